/*
 * Builds and writes a reader configuration card through a SAM-backed secure channel, and reads the
 * remaining credit counts from such cards. A caller first stores per-application key configuration
 * names, optional data maps and extra reader options on an instance, then calls GenerateCard.
 * GenerateCard authenticates the SAM, checks whether a JCOP update is needed, opens a secure
 * session, resolves each key into an OID for the chip's engine id, confirms those OIDs exist on
 * the reader, and passes the collected items to PersonalizeMedia. Every failure point becomes a
 * CardProgrammingResult instead of an exception. The static helpers list key configurations for an
 * engine, or open their own secure session to read credit counters, and use no instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBETO.UniversalProgrammer.Base;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;
using System.Diagnostics;
using ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;
using ElbetoGlobal.Smartcard;
using ElbetoGlobal.Asn1.Messaging.Artemis.Support;
using ElbetoGlobal.Asn1.Messaging.Artemis;
using ElbetoGlobal.Smartcard.Reader.Artemis.Applications.DataMapper;
using ElbetoGlobal.Smartcard.CardEdge.DESfire;

namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    /// <summary>
    /// Holds the settings for one config card. Only GenerateCard reads the instance fields and it
    /// never changes them, so every setter must be called before GenerateCard, and later calls
    /// reuse the same settings.
    /// </summary>
    public class ConfigCardGenerator
    {
        /// <summary>
        /// Used both to choose the SAM for authentication and to build the dispatcher. Only the
        /// constructors set it.
        /// </summary>
        protected string _readerName;
        /// <summary>
        /// Configuration name used to look up the SNMP authentication and privacy key OIDs.
        /// GenerateCard always uses it, so with the one-argument constructor SetSnmpKeys must be
        /// called first, or the lookup is given null.
        /// </summary>
        protected string _snmpConfig;
        /// <summary>
        /// Key configuration names for each card application. A null value, which is the default,
        /// makes GenerateCard skip that application entirely, so it adds neither key items nor
        /// configuration items for it.
        /// </summary>
        protected string _iClassElbetoAppConfig;
        /// <summary>
        /// When true, GenerateCard uses a fixed hex OID for the iClass encryption key instead of
        /// looking one up for the chip's engine id.
        /// </summary>
        protected bool _overrideIClassEncryptionKeyToElbeto = false;
        protected string _mifareElbetoAppConfig;
        protected string _desFireElbetoAppConfig;
        protected string _seosElbetoAppConfig;
        protected string _soElbetoAppConfig;

        /// <summary>
        /// Optional data maps. GenerateCard turns each non-null map into a configuration item, a
        /// key reference item and a key item.
        /// </summary>
        protected DataMap _map1;
        protected DataMap _map2;

        public bool OverrideIClassEncryptionKey
        {
            get { return _overrideIClassEncryptionKeyToElbeto; }
            set { _overrideIClassEncryptionKeyToElbeto = value; }
        }


        /// <summary>
        /// Extra items appended after all generated ones. Callers fill it through
        /// ReaderConfigOptions, which returns this same list, so changes made to it affect later
        /// GenerateCard calls.
        /// </summary>
        List<ConfigurationItem> _readerConfigOptions = new List<ConfigurationItem>();
        protected string _iClassOldElbetoKeyRollingConfig;
        /// <summary>
        /// Stays None until SetKeyRolling is called.
        /// </summary>
        protected KeyRolling _keyRolling = KeyRolling.None;

        /// <summary>
        /// Leaves the SNMP configuration null; see the note on _snmpConfig.
        /// </summary>
        public ConfigCardGenerator(string ReaderName)
        {
            _readerName = ReaderName;
        }

        public ConfigCardGenerator(string ReaderName, string SnmpConfig)
        {
            _readerName = ReaderName;
            _snmpConfig = SnmpConfig;
        }

        public void SetSnmpKeys(string SnmpConfig)
        {
            _snmpConfig = SnmpConfig;
        }

        public void SetIClassELBETOAppKey(string KeyConfiguration)
        {
            _iClassElbetoAppConfig = KeyConfiguration;
        }

        public void SetSoELBETOAppKey(string KeyConfiguration)
        {
            _soElbetoAppConfig = KeyConfiguration;
        }

        public void SetMifareELBETOAppKey(string KeyConfiguration)
        {
            _mifareElbetoAppConfig = KeyConfiguration;
        }

        public void SetDesFireELBETOAppKey(string KeyConfiguration)
        {
            _desFireElbetoAppConfig = KeyConfiguration;
        }

        public void SetSeosELBETOAppKey(string KeyConfiguration)
        {
            _seosElbetoAppConfig = KeyConfiguration;
        }

        public void SetOldIClassELBETOAppKey(string KeyConfiguration)
        {
            _iClassOldElbetoKeyRollingConfig = KeyConfiguration;
        }

        public void SetKeyRolling(KeyRolling keyRolling)
        {
            _keyRolling = keyRolling;
        }

        public void SetDataMap1(DataMap Map)
        {
            _map1 = Map;
        }
        public void SetDataMap2(DataMap Map)
        {
            _map2 = Map;
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers add their configuration items to it
        /// directly.
        /// </summary>
        public List<ConfigurationItem> ReaderConfigOptions
        {
            get
            {
                return _readerConfigOptions;
            }
        }

        /// <summary>
        /// Generate the Config Card
        /// </summary>
        public CardProgrammingResult GenerateCard(IDataManager dataManager, int NumberOfCredits)
        {
            // This outer catch logs any exception that is not handled closer in and turns it into
            // UnknownError. That covers failures in key lookups, in the SamWithSnmpSupport cast
            // and in ProcessDataMap.
            try
            {
                // authenticate - board, domain, SAM
                SamAuthentication.SetCurrentReader(dataManager.SamAuthManager, _readerName);
                // SAM authentication must succeed before anything touches the card. A false result
                // ends the run with UnknownError and makes no card calls.
                if (!SamAuthentication.CurrentSam.Authenticate())
                {
                    return CardProgrammingResult.UnknownError;
                }
                

                #region Program Config Card

                // Only the three listed outcomes stop the run; every other JCOP update result
                // falls through to programming.
                switch (ConfigCardHelper.UpdateJcopCardIfRequired(_readerName, false))
                {
                    case JCopCardUpdateResult.UpdateFailed:
                        return CardProgrammingResult.JcopAppletUploadError;

                    case JCopCardUpdateResult.NoCardOnReader:
                        return CardProgrammingResult.CardNotOnReader;

                    case JCopCardUpdateResult.SecureChannelError:
                        return CardProgrammingResult.SecureChannelError;

                    default:
                        {
                            break;
                        }
                }

                // The using blocks dispose the dispatcher and the SAM on every exit path. The
                // inner finally resets the SAM before it is disposed, even on early returns.
                using (IUniversalEncoderDispatcher dispatcher = DispatcherFactory.BuildDispatcher(_readerName))
                {
                    using (ArtemisSam sam = dispatcher.GetArtemisSam())
                    {
                        // The engine id picks which chip-specific OIDs every FindOid call below
                        // returns. If the SAM is not a SamWithSnmpSupport, the cast throws; the
                        // finally still resets the SAM, and the outer catch reports UnknownError.
                        try
                        {
                            
                            // get engine Id
                            var engineId = ((SamWithSnmpSupport)sam).ChipSpecificEngineId;

                            using (ConfigCardProgrammer configCard = SamAuthentication.CurrentSam.GetConfigCardProgrammer(sam))
                            {
                                // A null programmer ends the run before any secure session is
                                // attempted.
                                if (configCard == null)
                                {
                                    return CardProgrammingResult.UnknownError;
                                }

                                // Wake Field
                                try
                                {
                                    // The session uses the passive secure channel key from the
                                    // currently selected SAM. Any exception here, of any type, is
                                    // reported as SecureChannelError.
                                    configCard.SecureChannelMasterKey = SamAuthentication.CurrentSam.GetSecureChannelKeyPassive();
                                    configCard.StartSecureSession();
                                }
                                catch
                                {
                                    return CardProgrammingResult.SecureChannelError;
                                }
                                try
                                {
                                    // Only an ArtemisMessageException from the scan maps to
                                    // CardNotOnReader. Any other exception reaches the outer catch
                                    // and becomes UnknownError.
                                    configCard.ScanFieldForCard();
                                }
                                catch (ArtemisMessageException ex)
                                {
                                    
                                    Logging.Instance.LogException(this, TraceEventType.Error, ex);
                                    return CardProgrammingResult.CardNotOnReader;
                                }

                                // configItems holds tag and value reader settings. keyConfigItems
                                // holds key OIDs that are checked against the reader and then
                                // passed on as the key configuration items.
                                List<ConfigurationItem> configItems = new List<ConfigurationItem>();
                                List<KeyConfigurationItem> keyConfigItems = new List<KeyConfigurationItem>();

                                // these entries are required to program a config card
                                SNMPAuthenticationKeyConfigurationItem authKeyItem = new SNMPAuthenticationKeyConfigurationItem(dataManager.KeyManager.FindOid(engineId, _snmpConfig, KeyIdentifier.SNMP_AUTHENTICATION_KEY).OID);
                                // Both SNMP items are built for every card and go into their own
                                // parameter fields, not the two lists. Because of that, the reader
                                // key check below does not cover them.
                                SNMPPrivacyKeyConfigurationItem privacyKeyItem = new SNMPPrivacyKeyConfigurationItem(dataManager.KeyManager.FindOid(engineId, _snmpConfig, KeyIdentifier.SNMP_PRIVACY_KEY).OID);

                                #region iclass config
                                // iClass adds three key items. Only the authentication OID and the
                                // diversification OID also become configuration items, under tags
                                // "0104" and "0106". The encryption OID is only a key item, so the
                                // override changes only what is key-checked and sent as a key.
                                if (_iClassElbetoAppConfig != null)
                                {
                                    // iclass app public- key config
                                    string oid = dataManager.KeyManager.FindOid(engineId, _iClassElbetoAppConfig, KeyIdentifier.ICLASS_LEGACY_APP_APPLICATION_AUTHENTICATION_KEY).OID;
                                    KeyConfigurationItem keyConfigItemAppAuth = new KeyConfigurationItem(oid, KeyIdentifier.ICLASS_LEGACY_APP_APPLICATION_AUTHENTICATION_KEY);

                                    // encryption key configuration, optionally overridden with a fixed engine-independent OID
                                    string encryptionOid;
                                    // The fixed OID does not depend on the engine id, but it still
                                    // has to pass the reader key check like any other key item.
                                    if (_overrideIClassEncryptionKeyToElbeto)
                                    {
                                        encryptionOid = "2B0601040181E43801010201090501";
                                    }
                                    else
                                    {
                                        encryptionOid = dataManager.KeyManager.FindOid(engineId, _iClassElbetoAppConfig, KeyIdentifier.ICLASS_LEGACY_APP_ENCRYPTION_KEY).OID;
                                    }
                                    KeyConfigurationItem keyConfigItemEncrypt = new KeyConfigurationItem(encryptionOid, KeyIdentifier.ICLASS_LEGACY_APP_ENCRYPTION_KEY);

                                    string diversificationOid = dataManager.KeyManager.FindOid(engineId, _iClassElbetoAppConfig, KeyIdentifier.ICLASS_LEGACY_APP_DIVERSIFICATION_KEY).OID;
                                    KeyConfigurationItem keyConfigItemDiversify = new KeyConfigurationItem(diversificationOid, KeyIdentifier.ICLASS_LEGACY_APP_DIVERSIFICATION_KEY);

                                    keyConfigItems.Add(keyConfigItemAppAuth);
                                    keyConfigItems.Add(keyConfigItemEncrypt);
                                    keyConfigItems.Add(keyConfigItemDiversify);

                                    configItems.Add(new ConfigurationItem("0104", oid));
                                    configItems.Add(new ConfigurationItem("0106", diversificationOid));
                                }
                                
                                #endregion

                                #region mifare config
                                

                                // Mifare adds a single key item and no configuration item.
                                if (_mifareElbetoAppConfig != null)
                                {
                                    // mifare app public key config
                                    string oid = dataManager.KeyManager.FindOid(engineId, _mifareElbetoAppConfig, KeyIdentifier.MIFARE_ELBETO_APP_PUBLIC_KEY).OID;
                                    KeyConfigurationItem keyConfigItemMifareElbetoApp = new KeyConfigurationItem(oid, KeyIdentifier.MIFARE_ELBETO_APP_PUBLIC_KEY);

                                    keyConfigItems.Add(keyConfigItemMifareElbetoApp);
                                }
                                #endregion

                                #region desfire config

                                // DESFire adds a single key item and no configuration item.
                                if (_desFireElbetoAppConfig != null)
                                {
                                    // desfire app public key config
                                    string oid = dataManager.KeyManager.FindOid(engineId, _desFireElbetoAppConfig, KeyIdentifier.DESFIRE_ELBETO_APP_PUBLIC_KEY).OID;
                                    KeyConfigurationItem keyConfigItemDesFireElbetoApp = new KeyConfigurationItem(oid, KeyIdentifier.DESFIRE_ELBETO_APP_PUBLIC_KEY);

                                    keyConfigItems.Add(keyConfigItemDesFireElbetoApp);
                                }
                                #endregion

                                #region so config

                                // The SO application is resolved through the
                                // MIFARE_SO_APP_PUBLIC_KEY identifier and adds one key item only.
                                if (_soElbetoAppConfig != null)
                                {
                                    // SO ELBETO app key config
                                    KeyConfigurationItem keyConfigItemSoElbetoApp = new KeyConfigurationItem(dataManager.KeyManager.FindOid(engineId, _soElbetoAppConfig, KeyIdentifier.MIFARE_SO_APP_PUBLIC_KEY).OID, KeyIdentifier.MIFARE_SO_APP_PUBLIC_KEY);
                                    keyConfigItems.Add(keyConfigItemSoElbetoApp);
                                }
                                #endregion

                                #region seos config

                                // SEOS adds three key items. The mode OID is looked up too, but it
                                // appears only inside the configuration string below and is not
                                // key-checked.
                                if (_seosElbetoAppConfig != null)
                                {
                                    // seos app keys config
                                    string oidMasterTag = dataManager.KeyManager.FindOid(engineId, _seosElbetoAppConfig, KeyIdentifier.SEOS_ELBETO_APP_SCP_MASTER_TAG_KEY).OID;
                                    KeyConfigurationItem keyConfigItemSEOS = new KeyConfigurationItem(oidMasterTag, KeyIdentifier.SEOS_ELBETO_APP_SCP_MASTER_TAG_KEY);
                                    keyConfigItems.Add(keyConfigItemSEOS);

                                    string oidConfigMessage = dataManager.KeyManager.FindOid(engineId, _seosElbetoAppConfig, KeyIdentifier.SEOS_ELBETO_APP_SCP_CONFIG_MESSAGE_KEY).OID;
                                    keyConfigItemSEOS = new KeyConfigurationItem(oidConfigMessage, KeyIdentifier.SEOS_ELBETO_APP_SCP_CONFIG_MESSAGE_KEY);
                                    keyConfigItems.Add(keyConfigItemSEOS);

                                    string oidInternalAuth = dataManager.KeyManager.FindOid(engineId, _seosElbetoAppConfig, KeyIdentifier.SEOS_ELBETO_APP_SCP_ICE_INTERNAL_AUTHENTICATE_KEY).OID;
                                    keyConfigItemSEOS = new KeyConfigurationItem(oidInternalAuth, KeyIdentifier.SEOS_ELBETO_APP_SCP_ICE_INTERNAL_AUTHENTICATE_KEY);
                                    keyConfigItems.Add(keyConfigItemSEOS);

                                    string seosAppModeOid = dataManager.KeyManager.FindOid(engineId, _seosElbetoAppConfig, KeyIdentifier.SEOS_ELBETO_APP_SCP_MODE_ID).OID;

                                    // Each OID gets a length prefix from GetLV, in the order mode,
                                    // master tag, config message, internal authenticate. The fixed
                                    // hex suffix is appended unchanged. For example, a
                                    // six-character OID "A1B2C3" contributes "03A1B2C3".
                                    string seosConfigString = GetLV(seosAppModeOid) + GetLV(oidMasterTag) + GetLV(oidConfigMessage) + GetLV(oidInternalAuth) + "02010202FF00";

                                    configItems.Add(new ConfigurationItem("030107020200", seosConfigString));
                                }
                                #endregion

                                #region Maps 1 and 2

                                // ProcessDataMap must run before the key items are built, because
                                // it is what sets KeyOID and so supplies the OID for the key item
                                // and the key reference.
                                if (_map1 != null)
                                {
                                    BaseDataMap baseDataMap = ProcessDataMap(_map1, DataMapIndex.DataMap1);

                                    ConfigurationItem dataMap = new ConfigurationItem(baseDataMap.MapOID, baseDataMap.ToString());
                                    KeyConfigurationItem dataMapKey = new KeyConfigurationItem(baseDataMap.KeyOID);
                                    KeyReferenceConfigurationItem keyReference = new KeyReferenceConfigurationItem(baseDataMap.KeyRefOID, baseDataMap.KeyOID);

                                    configItems.Add(dataMap);
                                    configItems.Add(keyReference);
                                    keyConfigItems.Add(dataMapKey);
                                    // The serialized map is logged in the same form that is placed
                                    // in the configuration item.
                                    Logging.Instance.LogEvent(this, TraceEventType.Information, "MAP 1: " + baseDataMap.ToString());
                                }

                                // This is the same as map 1 except for the DataMap2 index, which
                                // ProcessDataMap passes into the map's constructor.
                                if (_map2 != null)
                                {
                                    BaseDataMap baseDataMap = ProcessDataMap(_map2, DataMapIndex.DataMap2);
                                    ConfigurationItem dataMap = new ConfigurationItem(baseDataMap.MapOID, baseDataMap.ToString());
                                    KeyConfigurationItem dataMapKey = new KeyConfigurationItem(baseDataMap.KeyOID);
                                    KeyReferenceConfigurationItem keyReference = new KeyReferenceConfigurationItem(baseDataMap.KeyRefOID, baseDataMap.KeyOID);

                                    configItems.Add(dataMap);
                                    configItems.Add(keyReference);
                                    keyConfigItems.Add(dataMapKey);
                                    Logging.Instance.LogEvent(this, TraceEventType.Information, "MAP 2: " + baseDataMap.ToString());
                                }
                                #endregion

                                #region Other config card items
                                

                                // add on any reader configuration that may have been specifed by the client
                                foreach (ConfigurationItem item in _readerConfigOptions)
                                {
                                    // Caller options are added last, after the generated items,
                                    // without any check for a duplicate tag or OID.
                                    configItems.Add(item);
                                    Logging.Instance.LogEvent(this, TraceEventType.Information, "{0}: {1} - {2}", item.Description, item.Oid, item.Value);
                                }
                                #endregion
                                
                                #region Check keys on reader

                                // check reader to ensure the keys exist
                                try
                                {
                                    // Any exception while enumerating or checking, including from
                                    // getting the manager, is logged and reported as
                                    // MissingKeyOrCreditError, not UnknownError.
                                    using (ElbetoGlobal.Smartcard.Reader.Artemis.Configuration.ConfigurationManager authConfigManager = SamAuthentication.CurrentSam.GetAuthConfigurationManager(sam))
                                    {
                                        // The mode is set before enumerating, so the three lists
                                        // below reflect the DoD configuration.
                                        authConfigManager.ConfigurationMode = ConfigurationMode.DoD;
                                        // The reader's OIDs are read under three fixed prefixes. A
                                        // key passes if it appears in any one of the three lists.
                                        List<string> dodOids = authConfigManager.EnumerateOIDs("03010709");
                                        List<string> dodOidsIClass = authConfigManager.EnumerateOIDs("2B0601040181E43801010201");
                                        List<string> dodOidsExtraMatrix = authConfigManager.EnumerateOIDs("2B0601040181E43801010201038522");
                                        foreach (KeyConfigurationItem item in keyConfigItems)
                                        {
                                            // Items with a null or empty OID skip the check. For
                                            // example, a key OID found only in the third list
                                            // passes, while one found in none of the lists stops
                                            // the whole run before the card is touched.
                                            if (!String.IsNullOrEmpty(item.Oid) && !dodOids.Contains(item.Oid))
                                            {
                                                if (!dodOidsIClass.Contains(item.Oid))
                                                {
                                                    if (!dodOidsExtraMatrix.Contains(item.Oid))
                                                    {
                                                        Logging.Instance.LogEvent(this, TraceEventType.Information, "Missing key: {0}.  Unable to generate config card.", item.Oid);
                                                        return CardProgrammingResult.MissingKeyOrCreditError;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // This logs under the Key type rather than this instance.
                                    Logging.Instance.LogException(typeof(Key), TraceEventType.Error, ex);
                                    return CardProgrammingResult.MissingKeyOrCreditError;
                                }

                                #endregion Check keys on reader


                                // build the parameters
                                ConfigCardParameters configCardParameters = new ConfigCardParameters();
                                // Both lists are handed over as they are, so their order is the
                                // order of the sections above.
                                configCardParameters.KeyConfigurationItems = keyConfigItems;
                                configCardParameters.ConfigurationItems = configItems;
                                configCardParameters.SNMPAuthenticationKeyItem = authKeyItem;
                                configCardParameters.SNMPPrivacyKeyItem = privacyKeyItem;
                                // NumberOfCredits is narrowed to short without a range check.
                                configCardParameters.NumberOfReaders = (short)NumberOfCredits;

                                // send parameters to board
                                try
                                {
                                    // Programming happens in this single call. Only the exception
                                    // types caught below decide the failure result.
                                    configCard.PersonalizeMedia(configCardParameters);
                                }
                                catch (ArtemisMessageException ex)
                                {

                                    Logging.Instance.LogException(this, TraceEventType.Error, ex);
                                    // Running out of counter values is reported the same way as a
                                    // missing key, so callers see one combined result for both.
                                    if (ex.ErrorCode == ErrorCode.EnumType.NoMoreCounterValues)
                                    {
                                        return CardProgrammingResult.MissingKeyOrCreditError;
                                    }
                                    else
                                    {
                                        return CardProgrammingResult.ProgrammingFailed;
                                    }
                                }
                                catch (ConfigCardProgrammerException ex)
                                {
                                    Logging.Instance.LogException(this, TraceEventType.Error, ex);
                                    // MissingConfigKeys and CredentialRanOut share
                                    // MissingKeyOrCreditError. CommunicationError has its own
                                    // result, and any other status is ProgrammingFailed.
                                    switch (ex.Status)
                                    {
                                        case ConfigCardProgrammerStatus.MissingConfigKeys:
                                        case ConfigCardProgrammerStatus.CredentialRanOut:
                                            {
                                                return CardProgrammingResult.MissingKeyOrCreditError;
                                            }
                                        case ConfigCardProgrammerStatus.CommunicationError:
                                            {
                                                return CardProgrammingResult.CommunicationError;
                                            }
                                        default:
                                            {
                                                return CardProgrammingResult.ProgrammingFailed;
                                            }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    
                                    Logging.Instance.LogException(this, TraceEventType.Error, ex);
                                    return CardProgrammingResult.ProgrammingFailed;
                                }
                                // Success is returned only after PersonalizeMedia returns without
                                // an exception.
                                return CardProgrammingResult.Success;
                            }
                        }
                        finally
                        {
                            // The SAM is reset on every path that got past the using, including
                            // success and early returns.
                            sam.Reset();
                        }
                    }
                }
                #endregion

                
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(this, TraceEventType.Error, ex);
                return CardProgrammingResult.UnknownError;
            }
        }

        /// <summary>
        /// Processes the Map passed in, and returns the reader-specific data map to use on the config card
        /// </summary>
        private BaseDataMap ProcessDataMap(DataMap Map, DataMapIndex MapIndex)
        {
            // Builds the reader-specific map for the given slot from the card type, then fills the
            // fields common to both map kinds.
            BaseDataMap dataMap;

            // Only Mifare1k and Mifare4k get a MifareDataMap. DESFire06, DESFireEV1 and any other
            // card type fall to the DESFire map.
            switch (Map.CardType)
            {
                case CardType.Mifare1k:
                case CardType.Mifare4k:
                    dataMap = new MifareDataMap(MapIndex, DataMapDataStruct.Default);
                    MifareDataMap mifareMap = dataMap as MifareDataMap;

                    // The Mifare AID is narrowed to ushort, while the DESFire branch keeps it as
                    // uint. Sector values are narrowed to byte.
                    mifareMap.AID = (ushort)Map.AID;
                    mifareMap.StartingSector = (byte)Map.Sector;
                    mifareMap.NumberOfSectorsToRead = (byte)Map.SectorsToRead;
                    dataMap.StartingPositionOfInputData = (uint)Map.DataOffset;
                    // The key number passes through byte before becoming the enum, so only the low
                    // byte of MifareKey is used.
                    mifareMap.AppKeyNumber = (DataMapMifareKeyType)(byte)Map.MifareKey;

                    break;

                case CardType.DESFire06:
                case CardType.DESFireEV1:
                default:
                    dataMap = new DESFireDataMap(MapIndex, DataMapDataStruct.Default);
                    DESFireDataMap desFireMap = dataMap as DESFireDataMap;

                    desFireMap.AID = (uint)Map.AID;
                    desFireMap.ClearText = Map.ClearTextFileTransmission;
                    desFireMap.FileToRead = (DESfireFileId)(byte)Map.FileNumber;
                    desFireMap.SizeToRead = Map.FileSize;
                    dataMap.StartingPositionOfInputData = (uint)Map.DataOffset;
                    desFireMap.KeyForAuthentication = (DESfireKeyId)(byte)Map.DESFireKey;
                    desFireMap.FileFreeAccess = Map.DESFireFreeFileAccess;
                    // Only the DESFire branch sets the authentication key algorithms, so a Mifare
                    // map keeps whatever defaults its constructor gives.
                    dataMap.DataMapAuthKeyAlgo = (DataMapAuthKeyAlgo)(byte)Map.AuthKeyAlgo;
                    // The conversion is by member name, not numeric value. If a name does not
                    // exist in DataMapAuthKeyDivAlgo, Enum.Parse throws an ArgumentException,
                    // which GenerateCard reports as UnknownError.
                    dataMap.DataMapAuthKeyDivAlgo = (DataMapAuthKeyDivAlgo)Enum.Parse(typeof(DataMapAuthKeyDivAlgo), Map.AuthKeyDivAlgo.ToString());
                    
                    break;
            }
            
            // The data fields, STX and ETX codes, output format and key OID are set for both card
            // types after the switch.
            MapDataFields(dataMap, Map);
            // The code is the sum of the bit type and the bit number. For example, a type value of
            // 256 and a bit number of 3 give code 259, so both parts must be chosen so that the
            // sum is a valid DataMapStxEtxCode.
            dataMap.DataMapStxCode = (DataMapStxEtxCode)(UInt16)((UInt16)Map.STXBitType + (ushort)Map.STXBitNumber);
            dataMap.DataMapEtxCode = (DataMapStxEtxCode)(ushort)((ushort)Map.ETXBitType + (ushort)Map.ETXBitNumber);
            dataMap.DataMapOutputFormat = (DataMapOutputFormat)(byte)Map.OutputFormat;
            // GenerateCard reads KeyOID right after this call to build the key item and the key
            // reference, so the map's AuthKey must be set.
            dataMap.KeyOID = Map.AuthKey.OID;

            return dataMap;
        }
        
        private void MapDataFields(BaseDataMap map, DataMap Map)
        {
            // Copies at most the first five entries into DataField1 to DataField5, in order. For
            // example, a list of three fills fields 1 to 3 and leaves fields 4 and 5 at their
            // defaults. A sixth or later entry is ignored, and an empty list changes nothing.
            if (Map.DataFields.Count > 0)
            {
                // Start and length are narrowed to ushort; output length, representation and type
                // are narrowed to byte.
                map.DataField1.StartBit = (ushort)Map.DataFields[0].Start;
                map.DataField1.Length = (ushort)Map.DataFields[0].Length;
                map.DataField1.OutputLength = (byte)Map.DataFields[0].OutputLength;
                map.DataField1.DataMapDataRep = (DataMapDataRep)(byte)Map.DataFields[0].DataRep;
                map.DataField1.DataMapDataType = (DataMapDataType)(byte)Map.DataFields[0].DataType;
            }
            if (Map.DataFields.Count > 1)
            {
                map.DataField2.StartBit = (ushort)Map.DataFields[1].Start;
                map.DataField2.Length = (ushort)Map.DataFields[1].Length;
                map.DataField2.OutputLength = (byte)Map.DataFields[1].OutputLength;
                map.DataField2.DataMapDataRep = (DataMapDataRep)(byte)Map.DataFields[1].DataRep;
                map.DataField2.DataMapDataType = (DataMapDataType)(byte)Map.DataFields[1].DataType;
            }

            if (Map.DataFields.Count > 2)
            {
                map.DataField3.StartBit = (ushort)Map.DataFields[2].Start;
                map.DataField3.Length = (ushort)Map.DataFields[2].Length;
                map.DataField3.OutputLength = (byte)Map.DataFields[2].OutputLength;
                map.DataField3.DataMapDataRep = (DataMapDataRep)(byte)Map.DataFields[2].DataRep;
                map.DataField3.DataMapDataType = (DataMapDataType)(byte)Map.DataFields[2].DataType;
            }

            if (Map.DataFields.Count > 3)
            {
                map.DataField4.StartBit = (ushort)Map.DataFields[3].Start;
                map.DataField4.Length = (ushort)Map.DataFields[3].Length;
                map.DataField4.OutputLength = (byte)Map.DataFields[3].OutputLength;
                map.DataField4.DataMapDataRep = (DataMapDataRep)(byte)Map.DataFields[3].DataRep;
                map.DataField4.DataMapDataType = (DataMapDataType)(byte)Map.DataFields[3].DataType;
            }

            if (Map.DataFields.Count > 4)
            {
                map.DataField5.StartBit = (ushort)Map.DataFields[4].Start;
                map.DataField5.Length = (ushort)Map.DataFields[4].Length;
                map.DataField5.OutputLength = (byte)Map.DataFields[4].OutputLength;
                map.DataField5.DataMapDataRep = (DataMapDataRep)(byte)Map.DataFields[4].DataRep;
                map.DataField5.DataMapDataType = (DataMapDataType)(byte)Map.DataFields[4].DataType;
            }
        }

        private static string GetLV(string value)
        {
            // Prefixes the hex string with its byte count, which is half its character count, as
            // uppercase hex. For example, "A1B2C3" has six characters, giving three bytes, so the
            // result is "03A1B2C3". "X2" is only a minimum width, so 256 bytes would give the
            // three-digit prefix "100".
            return (value.Length / 2).ToString("X2") + value;
        }


        public static List<string> GetiClassConfigurations(string engineID, IKeyManager keyManager)
        {
            // Returns whatever the key manager's GetConfiguration gives for this engine and the
            // fixed key name.
            return keyManager.GetConfiguration(engineID, "ICLASS_LEGACY_APP_AUTHENTICATION_KEY");
        }
        
        public static List<string> GetDESFireConfigurations(string engineID, IKeyManager keyManager)
        {
            // This uses a DESFire SO key name rather than the identifiers GenerateCard looks up.
            return keyManager.GetConfiguration(engineID, "DESFIRE_SO_APPLICATION_KEY_1");
        }
        public static List<string> GetMifareConfigurations(string engineID, IKeyManager keyManager)
        {
            return keyManager.GetConfiguration(engineID, "MIFARE_SO_AUTHENTICATION_KEY_A");
        }

        public static List<string> GetSoConfigurations(string engineID, IKeyManager keyManager)
        {
            return keyManager.GetConfiguration(engineID, "SO_ENCRYPTION_KEY");
        }

        public static List<string> GetSeosConfigurations(string engineID, IKeyManager keyManager)
        {
            return keyManager.GetConfiguration(engineID, "SEOS_SO_ADF_ENCRYPTION_PRIVACY_KEY");
        }


        /// <summary>
        /// This function uses the Secure Channel to communicate the config card credit counters
        /// </summary>
        /// <param name="readerName">The name of the reader that the card is on</param>
        /// <param name="secureChannelKey">the secure channel key</param>
        /// <param name="countersRemaining">out - the value of the credits remaining on the card</param>
        /// <returns>true if successful in communicating with the card, false otherwise</returns>
        public static bool GetCredentialCounters(string readerName, string secureChannelKey, out int countersRemaining)
        {
            // Set first so the out value is defined on every return, including failures.
            countersRemaining = 0;
            using (IUniversalEncoderDispatcher dispatcher = DispatcherFactory.BuildDispatcher(readerName))
            {
                using (ArtemisSam sam = dispatcher.GetArtemisSam())
                {
                    try
                    {
                        using (ConfigCardProgrammer configCard = new ConfigCardProgrammer(sam))
                        {
                            // Wake Field
                            try
                            {
                                // The caller supplies the key. No SAM authentication is done here,
                                // unlike in GenerateCard.
                                configCard.SecureChannelMasterKey = secureChannelKey;
                                configCard.StartSecureSession();
                            }
                            catch
                            {
                                // A secure session failure of any type is logged from a resource
                                // message and returns false without trying further.
                                Logging.Instance.LogEvent(typeof(ConfigCardGenerator), TraceEventType.Error, Core.Properties.Resources.SecureChannelError);
                                return false;
                            }
                            // Only the SNMPv3Config counter is read. If that key is missing, the
                            // method still returns true with zero.
                            Dictionary<ElbetoGlobal.Smartcard.Reader.Artemis.Configuration.CounterType, int> remainingCredentials = configCard.GetRemainingCredentials();
                            if (remainingCredentials.ContainsKey(CounterType.SNMPv3Config))
                            {
                                countersRemaining = remainingCredentials[CounterType.SNMPv3Config];
                            }
                            // The session is closed only on this success path. On an exception,
                            // only disposal runs.
                            configCard.CloseSecureSession();
                            return true;

                            
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions after the session opens are logged and fall through to the
                        // final false.
                        Logging.Instance.LogException(typeof(ConfigCardProgrammer), TraceEventType.Error, ex);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This function will communicate with the card to get the remaining credits
        /// </summary>
        /// <param name="readerName">The name of the reader that the card is on</param>
        /// <param name="secureChannelKey">the secure channel key</param>
        /// <returns>The remaining number of credits, or zero</returns>
        public static int ScanCardForCredits(string readerName, string secureChannelKey)
        {
            // Returns the card's credit count. It tries the card as a config card first and, on
            // any exception, as a key roller card.
            using (IUniversalEncoderDispatcher dispatcher = DispatcherFactory.BuildDispatcher(readerName))
            {
                using (ArtemisSam sam = dispatcher.GetArtemisSam())
                {
                    try
                    {
                        using (ConfigCardProgrammer configCard = new ConfigCardProgrammer(sam))
                        {
                            // Wake Field
                            try
                            {
                                configCard.SecureChannelMasterKey = secureChannelKey;
                                // As in GetCredentialCounters, the caller supplies the key, and a
                                // failed session returns 0 at once without the key roller
                                // fallback.
                                configCard.StartSecureSession();
                            }
                            catch
                            {
                                Logging.Instance.LogEvent(typeof(ConfigCardGenerator), TraceEventType.Error, Core.Properties.Resources.SecureChannelError);
                                return 0;
                            }
                            configCard.ScanFieldForCard();
                            // An exception from the scan, the selection or the read, or from
                            // constructing the programmer, moves on to the fallback below.
                            configCard.SelectConfigCard();
                            return configCard.GetRemainingCreditsInCard();
                        }
                    }
                    catch (Exception){
                        try
                        {
                            // The fallback uses a new programmer and a new secure session on the
                            // same SAM.
                            using (ConfigCardProgrammer configCard = new ConfigCardProgrammer(sam))
                            {
                                // Wake Field
                                try
                                {
                                    configCard.SecureChannelMasterKey = secureChannelKey;
                                    configCard.StartSecureSession();
                                }
                                catch
                                {
                                    Logging.Instance.LogEvent(typeof(ConfigCardGenerator), TraceEventType.Error, Core.Properties.Resources.SecureChannelError);
                                    return 0;
                                }
                                configCard.ScanFieldForCard();
                                // This path differs from the first only in selecting the key
                                // roller card.
                                configCard.SelectKeyRollerCard();
                                return configCard.GetRemainingCreditsInCard();
                            }
                        }
                        catch (Exception ex)
                        {
                            // If both attempts fail, the second exception is logged and the method
                            // falls through to 0.
                            Logging.Instance.LogException(typeof(ConfigCardProgrammer), TraceEventType.Error, ex);
                        }
                    }
                }
            }
            // Zero is returned for every failure, so a caller cannot tell a failure apart from a
            // card that really has no credits.
            return 0;
        }

        #region classes
        /// <summary>
        /// Stored through SetKeyRolling; the field's default is None.
        /// </summary>
        public enum KeyRolling
        {
            None,
            On,
            Off
        }
        #endregion
    }
}
