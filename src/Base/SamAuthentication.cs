using System;
using System.Diagnostics;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;
using ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer;

namespace ELBETO.UniversalProgrammer.Base
{
    /// <summary>
    /// The SAM credentials: the secure-channel key of each SAM, by engine ID.
    /// </summary>
    public interface ISamAuthManager
    {
        /// <summary>
        /// Null when no key is held for that engine ID.
        /// </summary>
        string GetSecureChannelKey(string engineId);
    }

    /// <summary>
    /// The SAM of one reader together with the credentials held for it. CurrentSam is the SAM
    /// of the reader chosen last through SetCurrentReader.
    /// </summary>
    public class SamAuthentication
    {
        private static volatile SamAuthentication _currentSam;

        private readonly ISamAuthManager _samAuthManager;
        private readonly string _readerName;
        private string _engineId;
        private string _authenticatedKey;

        internal SamAuthentication(ISamAuthManager samAuthManager, string readerName)
        {
            if (samAuthManager == null)
                throw new ArgumentNullException("samAuthManager");
            _samAuthManager = samAuthManager;
            _readerName = readerName;
        }

        public static SamAuthentication CurrentSam
        {
            get { return _currentSam; }
        }

        /// <summary>
        /// Reads the engine ID of the reader's SAM at once; a reader that cannot be opened is
        /// logged and leaves EngineID null, so this never throws for a bad reader.
        /// </summary>
        public static void SetCurrentReader(ISamAuthManager samAuthManager, string readerName)
        {
            SamAuthentication sam = new SamAuthentication(samAuthManager, readerName);
            sam.ReadEngineId();
            _currentSam = sam;
        }

        public string ReaderName
        {
            get { return _readerName; }
        }

        /// <summary>
        /// The engine ID of the SAM, read once from the SAM; null when it cannot be read.
        /// </summary>
        public string EngineID
        {
            get
            {
                if (_engineId == null)
                    ReadEngineId();
                return _engineId;
            }
        }

        /// <summary>
        /// Proves the held secure-channel key to the SAM. False when no key is held for its
        /// engine ID, when the SAM refuses the key, or when the SAM cannot be reached (logged).
        /// </summary>
        public bool Authenticate()
        {
            _authenticatedKey = null;
            try
            {
                using (IUniversalEncoderDispatcher dispatcher = DispatcherFactory.BuildDispatcher(_readerName))
                using (ArtemisSam sam = dispatcher.GetArtemisSam())
                {
                    _engineId = EngineIdOf(sam);
                    string key = _engineId == null ? null : _samAuthManager.GetSecureChannelKey(_engineId);
                    if (key == null)
                    {
                        Logging.Instance.LogEvent(this, TraceEventType.Warning, "No SAM credentials are held for engine ID {0} ({1}).", _engineId, _readerName);
                        return false;
                    }
                    if (!sam.Authenticate(key))
                    {
                        Logging.Instance.LogEvent(this, TraceEventType.Warning, "The SAM of {0} refused the secure-channel key.", _readerName);
                        return false;
                    }
                    _authenticatedKey = key;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(this, TraceEventType.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the engine ID from the SAM again and returns the key held for it (null if none).
        /// </summary>
        public string GetSecureChannelKey()
        {
            ReadEngineId();
            return _engineId == null ? null : _samAuthManager.GetSecureChannelKey(_engineId);
        }

        /// <summary>
        /// Does not touch the SAM, which the caller may hold open: the key accepted by the last
        /// Authenticate, else the key held for the engine ID already known (null if none).
        /// </summary>
        public string GetSecureChannelKeyPassive()
        {
            if (_authenticatedKey != null)
                return _authenticatedKey;
            return _engineId == null ? null : _samAuthManager.GetSecureChannelKey(_engineId);
        }

        /// <summary>
        /// A card programmer over the given SAM handle; null when there is no handle.
        /// </summary>
        public ConfigCardProgrammer GetConfigCardProgrammer(ArtemisSam sam)
        {
            return sam == null ? null : new ConfigCardProgrammer(sam);
        }

        /// <summary>
        /// A configuration manager over the given SAM handle once the SAM has accepted the
        /// credentials held for its engine ID; throws UnauthorizedAccessException otherwise.
        /// </summary>
        public ConfigurationManager GetAuthConfigurationManager(ArtemisSam sam)
        {
            if (sam == null)
                throw new ArgumentNullException("sam");
            string engineId = EngineIdOf(sam);
            string key = engineId == null ? null : _samAuthManager.GetSecureChannelKey(engineId);
            if (key == null || !sam.Authenticate(key))
                throw new UnauthorizedAccessException("The SAM of " + sam.ReaderName + " did not accept the held credentials.");
            return new ConfigurationManager(sam);
        }

        private static string EngineIdOf(ArtemisSam sam)
        {
            SamWithSnmpSupport snmpSam = sam as SamWithSnmpSupport;
            return snmpSam == null ? null : snmpSam.ChipSpecificEngineId;
        }

        private void ReadEngineId()
        {
            try
            {
                using (IUniversalEncoderDispatcher dispatcher = DispatcherFactory.BuildDispatcher(_readerName))
                using (ArtemisSam sam = dispatcher.GetArtemisSam())
                {
                    _engineId = EngineIdOf(sam);
                }
            }
            catch (Exception ex)
            {
                _engineId = null;
                Logging.Instance.LogException(this, TraceEventType.Error, ex);
            }
        }
    }
}
