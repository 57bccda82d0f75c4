/*
 * Checks the card on a reader for the updater applet and installs or refreshes it when needed.
 * UpdateJcopCardIfRequired opens its own dispatcher and SAM, gets a programmer from the current
 * SAM, starts a secure session and scans for a card. It then tries to select the key roller or
 * config applet. If selection throws, the applet is loaded; if selection succeeds, the applet is
 * reloaded only when the programmer reports that reloading is required. The result tells the
 * caller which of these happened or which stage failed.
 */
using System;
using ELBETO.UniversalProgrammer.Base;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;
using System.Diagnostics;
using ElbetoGlobal.Asn1.Messaging.Artemis;
using ElbetoGlobal.Asn1.Messaging.Artemis.Support;

namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    /// <summary>
    /// Outcomes of the applet check; GenerateCard stops only on UpdateFailed and NoCardOnReader.
    /// </summary>
    public enum JCopCardUpdateResult
    {
        NoUpdateRequired,
        UpdateSuccessful,
        UpdateFailed,
        NoCardOnReader,
        SecureChannelError
    }

    public static class ConfigCardHelper
    {
        /// <summary>
        /// Reads SamAuthentication.CurrentSam, so the caller selects the SAM for this reader first,
        /// as GenerateCard does. isElitePrepCard picks both the applet that is selected and the
        /// updater instance type that is loaded.
        /// </summary>
        public static JCopCardUpdateResult UpdateJcopCardIfRequired(string readerName, bool isElitePrepCard)
        {
            using (Base.IUniversalEncoderDispatcher dispatcher = Base.DispatcherFactory.BuildDispatcher(readerName))
            {
                using (ArtemisSam sam = dispatcher.GetArtemisSam())
                {
                    try
                    {
                        using (ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.ConfigCardProgrammer programmer = Base.SamAuthentication.CurrentSam.GetConfigCardProgrammer(sam))
                        {
                            // A null programmer returns UpdateFailed before any session is opened,
                            // though the SAM is still reset.
                            if (programmer == null)
                            {
                                return JCopCardUpdateResult.UpdateFailed;
                            }

                            try
                            {
                                try
                                {
                                    try
                                    {
                                        // Any exception while setting the key or starting the
                                        // session becomes SecureChannelError; the outer finally
                                        // still calls CloseSecureSession on that path.
                                        programmer.SecureChannelMasterKey = Base.SamAuthentication.CurrentSam.GetSecureChannelKeyPassive();
                                        programmer.StartSecureSession();
                                    }
                                    catch
                                    {
                                        Base.Logging.Instance.LogEvent(typeof(ConfigCardGenerator), TraceEventType.Error, Properties.Resources.SecureChannelError);
                                        return JCopCardUpdateResult.SecureChannelError;
                                    }

                                    // Only an ArtemisMessageException from the scan maps to
                                    // NoCardOnReader; other exceptions leave this method and reach
                                    // the caller.
                                    programmer.ScanFieldForCard();
                                }
                                catch (ArtemisMessageException ex)
                                {
                                    Base.Logging.Instance.LogException(typeof(ConfigCardHelper), TraceEventType.Error, ex);
                                    return JCopCardUpdateResult.NoCardOnReader;
                                }

                                try
                                {
                                    // Any exception from selecting the applet leads to the catch
                                    // below, which loads the updater applet instead of failing.
                                    if (isElitePrepCard)
                                    {
                                        programmer.SelectKeyRollerCard();
                                    }
                                    else
                                    {
                                        programmer.SelectConfigCard();
                                    }
                                }
                                catch
                                {
                                    try
                                    {
                                        Base.Logging.Instance.LogEvent(typeof(ConfigCardHelper), TraceEventType.Information, "Loading JCOP applet...");
                                        // Uses Upact for key roller cards and Bootstrap otherwise.
                                        // A successful load returns at once and skips the
                                        // RequiresAppletReloading check.
                                        programmer.LoadUpdaterApplet(isElitePrepCard ? ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.UpdaterInstanceType.Upact : ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.UpdaterInstanceType.Bootstrap);
                                        return JCopCardUpdateResult.UpdateSuccessful;
                                    }
                                    catch (Exception ex)
                                    {
                                        Base.Logging.Instance.LogEvent(typeof(ConfigCardHelper), TraceEventType.Information, "An error occurred loading the JCOP applet.");
                                        Base.Logging.Instance.LogException(typeof(ConfigCardHelper), TraceEventType.Error, ex);
                                        return JCopCardUpdateResult.UpdateFailed;
                                    }
                                }

                                // Reached only when selection succeeded; the same load is repeated
                                // to bring the applet up to date.
                                if (programmer.RequiresAppletReloading())
                                {
                                    try
                                    {
                                        Base.Logging.Instance.LogEvent(typeof(ConfigCardHelper), TraceEventType.Information, "Updating JCOP applet to latest version...");
                                        programmer.LoadUpdaterApplet(isElitePrepCard ? ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.UpdaterInstanceType.Upact : ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.UpdaterInstanceType.Bootstrap);
                                        return JCopCardUpdateResult.UpdateSuccessful;
                                    }
                                    catch (Exception ex)
                                    {
                                        Base.Logging.Instance.LogEvent(typeof(ConfigCardHelper), TraceEventType.Information, "An error occurred updating JCOP applet to latest version.");
                                        Base.Logging.Instance.LogException(typeof(ConfigCardHelper), TraceEventType.Error, ex);
                                        return JCopCardUpdateResult.UpdateFailed;
                                    }
                                }

                                return JCopCardUpdateResult.NoUpdateRequired;
                            }
                            finally
                            {
                                // Runs on every return after the programmer was obtained,
                                // including a failed session start, and before the SAM is reset.
                                programmer.CloseSecureSession();
                            }
                        }
                    }
                    finally
                    {
                        // Resets the SAM on every exit, including the null-programmer return and
                        // exceptions passing to the caller.
                        sam.Reset();
                    }
                }
            }
        }
    }
}
