/*
 * Programs a key roller card with the current and new SNMP authentication and privacy key items
 * plus a credit count. GenerateCard authenticates the SAM selected for the reader and lets
 * ConfigCardHelper install or refresh the card applet. It then opens its own dispatcher and SAM,
 * starts a secure session, finds the card and sends the personalisation parameters. Each failing
 * stage is logged and mapped to a CardProgrammingResult, and anything not caught on the way ends
 * as UnknownError.
 */
using ElbetoGlobal.Asn1.Messaging.Artemis;
using ElbetoGlobal.Asn1.Messaging.Artemis.Support;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    public class ElitePrepCardGenerator
    {
        /// <summary>
        /// Reader used for SAM selection, the applet check and the dispatcher; set only by the
        /// constructor.
        /// </summary>
        protected string _readerName;

        public ElitePrepCardGenerator(String ReaderName)
        {
            _readerName = ReaderName;
        }

        /// <summary>
        /// Returns Success only after PersonalizeMedia completes without throwing.
        /// currentSnmpConfig and newSnmpConfig are configuration names used both for the key
        /// lookups and for choosing the ICE number.
        /// </summary>
        public CardProgrammingResult GenerateCard(Base.IDataManager dataManager, string currentSnmpConfig, string newSnmpConfig, int NumberOfCredits)
        {
            try
            {
                // Must come before the helper call and GetConfigCardProgrammer, which both read
                // SamAuthentication.CurrentSam.
                Base.SamAuthentication.SetCurrentReader(dataManager.SamAuthManager, _readerName);

                // A failed SAM authentication is reported as UnknownError, not as a secure-channel
                // or card error.
                if (!Base.SamAuthentication.CurrentSam.Authenticate())
                    return CardProgrammingResult.UnknownError;

                // The helper opens and resets its own dispatcher and SAM. Only UpdateFailed and
                // NoCardOnReader stop here; every other result, including SecureChannelError,
                // falls through to programming.
                switch (ConfigCardHelper.UpdateJcopCardIfRequired(_readerName, true))
                {
                    case JCopCardUpdateResult.UpdateFailed:
                        return CardProgrammingResult.JcopAppletUploadError;
                    case JCopCardUpdateResult.NoCardOnReader:
                        return CardProgrammingResult.CardNotOnReader;
                    default:
                        {
                            using (Base.IUniversalEncoderDispatcher dispatcher = Base.DispatcherFactory.BuildDispatcher(_readerName))
                            {
                                // The finally block below resets this SAM on every exit from the
                                // inner try, including the early returns.
                                using (ArtemisSam psam = dispatcher.GetArtemisSam())
                                {
                                    try
                                    {
                                        string chipSpecificEngineId = string.Empty;

                                        using (ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.ConfigCardProgrammer programmer = Base.SamAuthentication.CurrentSam.GetConfigCardProgrammer(psam))
                                        {
                                            // A null programmer is reported as UnknownError before
                                            // any card access.
                                            if (programmer == null)
                                            {
                                                return CardProgrammingResult.UnknownError;
                                            }

                                            SNMPAuthenticationKeyConfigurationItem currentAuth;
                                            SNMPPrivacyKeyConfigurationItem currentPriv;
                                            SNMPAuthenticationKeyConfigurationItem newAuth;
                                            SNMPPrivacyKeyConfigurationItem newPriv;
                                            ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.SNMPKeyRollerCardParameters param;

                                            try
                                            {
                                                // The engine ID keys the SNMP key lookups below. If
                                                // the SAM is not a SamWithSnmpSupport the cast
                                                // throws; no inner handler catches that, so the
                                                // method returns UnknownError.
                                                chipSpecificEngineId = ((SamWithSnmpSupport)psam).ChipSpecificEngineId;
                                                try
                                                {
                                                    // Any exception of any type while setting the key or
                                                    // starting the session becomes SecureChannelError.
                                                    programmer.SecureChannelMasterKey = Base.SamAuthentication.CurrentSam.GetSecureChannelKeyPassive();
                                                    programmer.StartSecureSession();
                                                }
                                                catch
                                                {
                                                    Base.Logging.Instance.LogEvent(this, TraceEventType.Error, Properties.Resources.SecureChannelError);
                                                    return CardProgrammingResult.SecureChannelError;
                                                }

                                                // An ArtemisMessageException from the scan, or from
                                                // reading the engine ID, is reported as
                                                // CardNotOnReader.
                                                programmer.ScanFieldForCard();
                                            }
                                            catch (ArtemisMessageException ex)
                                            {
                                                Base.Logging.Instance.LogException(this, TraceEventType.Error, ex);
                                                return CardProgrammingResult.CardNotOnReader;
                                            }

                                            // Set the SNMP parameters of the card
                                            currentAuth = new SNMPAuthenticationKeyConfigurationItem(dataManager.KeyManager.FindOid(chipSpecificEngineId, currentSnmpConfig, "SNMP_AUTHENTICATION_KEY").OID);
                                            // Each of the four lookups pairs a configuration name
                                            // with a key type for this chip's engine ID. They sit
                                            // outside the inner handlers, so an exception from any
                                            // lookup ends as UnknownError.
                                            currentPriv = new SNMPPrivacyKeyConfigurationItem(dataManager.KeyManager.FindOid(chipSpecificEngineId, currentSnmpConfig, "SNMP_PRIVACY_KEY").OID);
                                            newAuth = new SNMPAuthenticationKeyConfigurationItem(dataManager.KeyManager.FindOid(chipSpecificEngineId, newSnmpConfig, "SNMP_AUTHENTICATION_KEY").OID);
                                            newPriv = new SNMPPrivacyKeyConfigurationItem(dataManager.KeyManager.FindOid(chipSpecificEngineId, newSnmpConfig, "SNMP_PRIVACY_KEY").OID);

                                            param = new ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.SNMPKeyRollerCardParameters();
                                            // The cast keeps only the low 16 bits in an unchecked
                                            // context, so 40000 credits would be sent as -25536.
                                            param.NumberOfReaders = (Int16)NumberOfCredits;
                                            param.CurrentSNMPAuthenticationKeyItem = currentAuth;
                                            param.CurrentSNMPPrivacyKeyItem = currentPriv;
                                            param.NewSNMPAuthenticationKeyItem = newAuth;
                                            param.NewSNMPPrivacyKeyItem = newPriv;

                                            // Takes the first configuration name that contains
                                            // "ICE", checking case-sensitively in the new name
                                            // first, then the current one, and falls back to
                                            // ICE9999. For example, current "ICE0012" and new
                                            // "Default" gives ICE0012.
                                            string iceSubstring = "ICE";
                                            if (newSnmpConfig.Contains(iceSubstring))
                                                param.ICENumber = newSnmpConfig;
                                            else if (currentSnmpConfig.Contains(iceSubstring))
                                                param.ICENumber = currentSnmpConfig;
                                            else
                                                param.ICENumber = "ICE9999";

                                            try
                                            {
                                                // Errors are mapped by exception type, and the
                                                // handler order matters: the final catch takes every
                                                // remaining exception as ProgrammingFailed.
                                                programmer.PersonalizeMedia(param);
                                            }
                                            catch (ArtemisMessageException ex)
                                            {
                                                Base.Logging.Instance.LogException(this, TraceEventType.Error, ex);
                                                // A missing suitable key is reported as a key or
                                                // credit problem; any other message error is
                                                // reported as ProgrammingFailed.
                                                if (ex.ErrorCode == ErrorCode.EnumType.ERROR_NO_SUITABLE_KEY_FOUND)
                                                {
                                                    return CardProgrammingResult.MissingKeyOrCreditError;
                                                }
                                                else
                                                {
                                                    return CardProgrammingResult.ProgrammingFailed;
                                                }
                                            }
                                            catch (ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.ConfigCardProgrammerException ex)
                                            {
                                                Base.Logging.Instance.LogException(this, TraceEventType.Error, ex);
                                                switch (ex.Status)
                                                {
                                                    // Both of these statuses are reported to the caller
                                                    // as a key or credit problem.
                                                    case ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.ConfigCardProgrammerStatus.ConfigCard_UnableToProcessRequest:
                                                    case ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.ConfigCardProgrammerStatus.ConfigCard_UserAlreadyExists:
                                                        return CardProgrammingResult.MissingKeyOrCreditError;
                                                    // Only this status yields CommunicationError.
                                                    case ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer.ConfigCardProgrammerStatus.ConfigCard_CommBrdgError:
                                                        return CardProgrammingResult.CommunicationError;
                                                    default:
                                                        return CardProgrammingResult.ProgrammingFailed;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Base.Logging.Instance.LogException(this, TraceEventType.Error, ex);
                                                return CardProgrammingResult.ProgrammingFailed;
                                            }

                                            // The success log records both configuration names,
                                            // e.g. "ICE0012 rolled to ICE0013".
                                            Base.Logging.Instance.LogEvent(this, TraceEventType.Information, string.Format("Elite Prep Card Programmed, {0} rolled to {1}.", currentSnmpConfig, newSnmpConfig));
                                            return CardProgrammingResult.Success;
                                        }
                                    }
                                    finally
                                    {
                                        // Runs after the programmer's using block has disposed it,
                                        // on every exit path, so the SAM is reset even after
                                        // Success.
                                        psam.Reset();
                                    }
                                }
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                // Catches everything not handled above, including failures from SAM selection,
                // authentication, the applet helper, dispatcher creation and the key lookups.
                Base.Logging.Instance.LogException(this, TraceEventType.Error, ex);
                return CardProgrammingResult.UnknownError;
            }
        }

        /// <summary>
        /// Lists the SNMP authentication key configurations known for the engine ID; the true and
        /// 16 arguments are passed to IKeyManager.GetConfiguration unchanged.
        /// </summary>
        public static List<string> GetSnmpKeyConfigurations(string engineID, Base.IKeyManager keyManager)
        {
            return keyManager.GetConfiguration(engineID, "SNMP_AUTHENTICATION_KEY", true, 16);
        }
    }
}
