using System;
using System.Collections.Generic;
using System.Diagnostics;
using ElbetoGlobal.Smartcard;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;

namespace ELBETO.UniversalProgrammer.Base
{
    /// <summary>
    /// Gives access to the encoder behind one reader name.
    /// </summary>
    public interface IUniversalEncoderDispatcher : IDisposable
    {
        /// <summary>
        /// Opens the reader's SAM; the caller disposes the handle.
        /// </summary>
        ArtemisSam GetArtemisSam();
    }

    public static class DispatcherFactory
    {
        public static IUniversalEncoderDispatcher BuildDispatcher(string readerName)
        {
            if (string.IsNullOrEmpty(readerName))
                throw new ArgumentException("A reader name is required.", "readerName");
            return new UniversalEncoderDispatcher(readerName);
        }

        private class UniversalEncoderDispatcher : IUniversalEncoderDispatcher
        {
            private readonly string _readerName;
            private bool _disposed;

            public UniversalEncoderDispatcher(string readerName)
            {
                _readerName = readerName;
            }

            public ArtemisSam GetArtemisSam()
            {
                if (_disposed)
                    throw new ObjectDisposedException("IUniversalEncoderDispatcher");
                return ArtemisSam.Open(_readerName);
            }

            /// <summary>
            /// The SAM handles belong to the callers, which dispose them themselves.
            /// </summary>
            public void Dispose()
            {
                _disposed = true;
            }
        }
    }

    public static class UEReaderManager
    {
        /// <summary>
        /// The names of the readers with an encoder attached; empty when they cannot be listed.
        /// </summary>
        public static List<string> GetAvailableReaders()
        {
            try
            {
                return SimulatedEncoder.ListReaders();
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(typeof(UEReaderManager), TraceEventType.Error, ex);
                return new List<string>();
            }
        }
    }
}
