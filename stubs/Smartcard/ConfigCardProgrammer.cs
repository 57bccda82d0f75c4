// Stand-in for the maker's smart-card SDK: the programmer that writes configuration and key-roller cards through the SAM.
using System;
using System.Collections.Generic;
using ElbetoGlobal.Asn1.Messaging.Artemis;
using ElbetoGlobal.Asn1.Messaging.Artemis.Support;
using ElbetoGlobal.Smartcard;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;

namespace ElbetoGlobal.UniversalEncoder.Stubs.ConfigCardProgrammer
{
    /// <summary>The card applet to load: Bootstrap is the configuration-card applet, Upact the key-roller applet.</summary>
    public enum UpdaterInstanceType { Bootstrap, Upact }

    public enum ConfigCardProgrammerStatus
    {
        MissingConfigKeys, CredentialRanOut, CommunicationError,
        ConfigCard_UnableToProcessRequest, ConfigCard_UserAlreadyExists, ConfigCard_CommBrdgError
    }

    public class ConfigCardProgrammerException : Exception
    {
        public ConfigCardProgrammerException(ConfigCardProgrammerStatus status, string message) : base(status + ": " + message)
        {
            Status = status;
        }

        public ConfigCardProgrammerStatus Status { get; private set; }
    }

    /// <summary>What a configuration card carries, and how many readers (credits) it may configure.</summary>
    public class ConfigCardParameters
    {
        public List<KeyConfigurationItem> KeyConfigurationItems { get; set; }
        public List<ConfigurationItem> ConfigurationItems { get; set; }
        public SNMPAuthenticationKeyConfigurationItem SNMPAuthenticationKeyItem { get; set; }
        public SNMPPrivacyKeyConfigurationItem SNMPPrivacyKeyItem { get; set; }
        public short NumberOfReaders { get; set; }
    }

    /// <summary>What a key-roller card carries: the current and the new SNMP keys, and how many readers it may roll.</summary>
    public class SNMPKeyRollerCardParameters
    {
        public short NumberOfReaders { get; set; }
        public string ICENumber { get; set; }
        public SNMPAuthenticationKeyConfigurationItem CurrentSNMPAuthenticationKeyItem { get; set; }
        public SNMPPrivacyKeyConfigurationItem CurrentSNMPPrivacyKeyItem { get; set; }
        public SNMPAuthenticationKeyConfigurationItem NewSNMPAuthenticationKeyItem { get; set; }
        public SNMPPrivacyKeyConfigurationItem NewSNMPPrivacyKeyItem { get; set; }
    }

    /// <summary>
    /// Talks to the card on the SAM's reader. Order: StartSecureSession (with the SAM's secure-channel key), ScanFieldForCard,
    /// then Select* / LoadUpdaterApplet / PersonalizeMedia. Card operations without a session are an InvalidOperationException.
    /// </summary>
    public class ConfigCardProgrammer : IDisposable
    {
        private readonly ArtemisSam _sam;
        private string _secureChannelMasterKey;
        private bool _inSession;
        private int _sessionEpoch;
        private bool _scanned;
        private CardApplet _selected;

        public ConfigCardProgrammer(ArtemisSam sam)
        {
            if (sam == null)
                throw new ArgumentNullException("sam");
            _sam = sam;
        }

        public string SecureChannelMasterKey { set { _secureChannelMasterKey = value; } }

        /// <summary>Opens the secure channel; a key other than the SAM's secure-channel key is an ArtemisMessageException.</summary>
        public void StartSecureSession()
        {
            lock (SimulatedEncoder.Sync)
            {
                CloseSecureSession();
                if (!_sam.Authenticate(_secureChannelMasterKey))
                    throw new ArtemisMessageException(ErrorCode.EnumType.SecurityStatusNotSatisfied, "The secure-channel key does not match the SAM.");
                _inSession = true;
                _sessionEpoch = _sam.SessionEpoch;
            }
        }

        public void CloseSecureSession()
        {
            _inSession = false;
            _scanned = false;
            _selected = CardApplet.None;
        }

        /// <summary>Detects the card on the reader; no card is an ArtemisMessageException (NoCardInField).</summary>
        public CardInfo ScanFieldForCard()
        {
            lock (SimulatedEncoder.Sync)
            {
                CheckSession();
                _scanned = true;
                _selected = CardApplet.None;
                ScannedCard();
                return new CardInfo();
            }
        }

        public void SelectConfigCard() { Select(CardApplet.ConfigCard); }

        public void SelectKeyRollerCard() { Select(CardApplet.KeyRoller); }

        /// <summary>Credits held by the selected card.</summary>
        public int GetRemainingCreditsInCard()
        {
            lock (SimulatedEncoder.Sync)
            {
                return SelectedCard().Credits;
            }
        }

        /// <summary>The SAM's credit counters.</summary>
        public Dictionary<CounterType, int> GetRemainingCredentials()
        {
            lock (SimulatedEncoder.Sync)
            {
                CheckSession();
                return new Dictionary<CounterType, int>(_sam.Reader.Sam.Counters);
            }
        }

        /// <summary>
        /// Installs the applet (Bootstrap: configuration card, Upact: key roller) at the current version and selects it.
        /// Replacing a different applet leaves a blank card; reloading the same applet keeps what the card holds.
        /// </summary>
        public void LoadUpdaterApplet(UpdaterInstanceType instanceType)
        {
            lock (SimulatedEncoder.Sync)
            {
                SimCard card = ScannedCard();
                CardApplet applet = instanceType == UpdaterInstanceType.Upact ? CardApplet.KeyRoller : CardApplet.ConfigCard;
                if (card.Applet != applet)
                {
                    card.Items.Clear();
                    card.Credits = 0;
                }
                card.Applet = applet;
                card.AppletVersion = SimulatedEncoder.CurrentAppletVersion;
                _selected = applet;
            }
        }

        /// <summary>True when the selected applet is older than the current version.</summary>
        public bool RequiresAppletReloading()
        {
            lock (SimulatedEncoder.Sync)
            {
                return SelectedCard().AppletVersion < SimulatedEncoder.CurrentAppletVersion;
            }
        }

        /// <summary>
        /// Writes a configuration card. Every key it names must be in the SAM (else MissingConfigKeys); NumberOfReaders
        /// credits move from the SAM's SNMPv3Config counter onto the card (too few: CredentialRanOut).
        /// </summary>
        public void PersonalizeMedia(ConfigCardParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            lock (SimulatedEncoder.Sync)
            {
                SimCard card = CardWithApplet(CardApplet.ConfigCard);
                var keyOids = new List<string>
                {
                    parameters.SNMPAuthenticationKeyItem == null ? null : parameters.SNMPAuthenticationKeyItem.Oid,
                    parameters.SNMPPrivacyKeyItem == null ? null : parameters.SNMPPrivacyKeyItem.Oid
                };
                var keyItems = parameters.KeyConfigurationItems ?? new List<KeyConfigurationItem>();
                foreach (KeyConfigurationItem item in keyItems)
                    if (!string.IsNullOrEmpty(item.Oid))
                        keyOids.Add(item.Oid);
                List<string> missing = MissingKeys(keyOids);
                if (missing.Count > 0)
                    throw new ConfigCardProgrammerException(ConfigCardProgrammerStatus.MissingConfigKeys, "The SAM lacks key(s) " + string.Join(", ", missing) + ".");

                var configItems = parameters.ConfigurationItems ?? new List<ConfigurationItem>();
                foreach (ConfigurationItem item in configItems)
                    if (!Hex.IsHex(item.Oid) || (item.Value.Length > 0 && !Hex.IsHex(item.Value)))
                        throw new ConfigCardProgrammerException(ConfigCardProgrammerStatus.ConfigCard_UnableToProcessRequest,
                            "A configuration item is not hex: " + item.Oid + " = " + item.Value);

                TakeCredits(parameters.NumberOfReaders, ConfigCardProgrammerStatus.CredentialRanOut);

                card.Items.Clear();
                card.Items.Add(Item("SNMPAuthenticationKey", keyOids[0]));
                card.Items.Add(Item("SNMPPrivacyKey", keyOids[1]));
                foreach (KeyConfigurationItem item in keyItems)
                    if (!string.IsNullOrEmpty(item.Oid))
                        card.Items.Add(Item(item.Identifier.HasValue ? item.Identifier.Value.ToString() : "Key", item.Oid));
                foreach (ConfigurationItem item in configItems)
                    card.Items.Add(Item(item.Oid, item.Value));
                card.Credits += parameters.NumberOfReaders;
            }
        }

        /// <summary>
        /// Writes a key-roller card. The four SNMP keys must be in the SAM (else ArtemisMessageException
        /// ERROR_NO_SUITABLE_KEY_FOUND); NumberOfReaders credits move onto the card (too few: ConfigCard_UnableToProcessRequest).
        /// </summary>
        public void PersonalizeMedia(SNMPKeyRollerCardParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            lock (SimulatedEncoder.Sync)
            {
                SimCard card = CardWithApplet(CardApplet.KeyRoller);
                var keys = new List<KeyValuePair<string, string>>
                {
                    Item("CurrentSNMPAuthenticationKey", parameters.CurrentSNMPAuthenticationKeyItem == null ? null : parameters.CurrentSNMPAuthenticationKeyItem.Oid),
                    Item("CurrentSNMPPrivacyKey", parameters.CurrentSNMPPrivacyKeyItem == null ? null : parameters.CurrentSNMPPrivacyKeyItem.Oid),
                    Item("NewSNMPAuthenticationKey", parameters.NewSNMPAuthenticationKeyItem == null ? null : parameters.NewSNMPAuthenticationKeyItem.Oid),
                    Item("NewSNMPPrivacyKey", parameters.NewSNMPPrivacyKeyItem == null ? null : parameters.NewSNMPPrivacyKeyItem.Oid)
                };
                List<string> missing = MissingKeys(keys.ConvertAll(k => k.Value));
                if (missing.Count > 0)
                    throw new ArtemisMessageException(ErrorCode.EnumType.ERROR_NO_SUITABLE_KEY_FOUND, "The SAM lacks key(s) " + string.Join(", ", missing) + ".");

                TakeCredits(parameters.NumberOfReaders, ConfigCardProgrammerStatus.ConfigCard_UnableToProcessRequest);

                card.Items.Clear();
                card.Items.Add(Item("ICENumber", parameters.ICENumber ?? string.Empty));
                card.Items.AddRange(keys);
                card.Credits += parameters.NumberOfReaders;
            }
        }

        public void Dispose() { CloseSecureSession(); }

        private void Select(CardApplet applet)
        {
            lock (SimulatedEncoder.Sync)
            {
                SimCard card = ScannedCard();
                _selected = CardApplet.None;
                if (card.Applet != applet)
                    throw new ArtemisMessageException(ErrorCode.EnumType.ApplicationNotFound, "The card holds no " + applet + " applet.");
                _selected = applet;
            }
        }

        private void CheckSession()
        {
            _sam.CheckOpen();
            if (!_inSession || _sessionEpoch != _sam.SessionEpoch)
                throw new InvalidOperationException("No secure session is open; call StartSecureSession first.");
        }

        private SimCard ScannedCard()
        {
            CheckSession();
            if (!_scanned)
                throw new ArtemisMessageException(ErrorCode.EnumType.ConditionsNotSatisfied, "Scan the field for a card first.");
            SimCard card = _sam.Reader.Card;
            if (card == null)
                throw new ArtemisMessageException(ErrorCode.EnumType.NoCardInField, "There is no card on reader " + _sam.ReaderName + ".");
            return card;
        }

        private SimCard SelectedCard()
        {
            SimCard card = ScannedCard();
            if (_selected == CardApplet.None || card.Applet != _selected)
                throw new ArtemisMessageException(ErrorCode.EnumType.ConditionsNotSatisfied, "No card applet is selected.");
            return card;
        }

        private SimCard CardWithApplet(CardApplet applet)
        {
            SimCard card = ScannedCard();
            if (card.Applet != applet)
                throw new ArtemisMessageException(ErrorCode.EnumType.ApplicationNotFound, "The card holds no " + applet + " applet.");
            _selected = applet;
            return card;
        }

        private List<string> MissingKeys(List<string> oids)
        {
            var missing = new List<string>();
            foreach (string oid in oids)
                if (_sam.Reader.Sam.FindKey(oid) == null)
                    missing.Add(string.IsNullOrEmpty(oid) ? "(none given)" : oid);
            return missing;
        }

        /// <summary>Takes the credits from the SAM's SNMPv3Config counter, or refuses with the given status.</summary>
        private void TakeCredits(short numberOfReaders, ConfigCardProgrammerStatus refusal)
        {
            if (numberOfReaders < 1)
                throw new ConfigCardProgrammerException(ConfigCardProgrammerStatus.ConfigCard_UnableToProcessRequest,
                    "A card must carry at least one reader credit, not " + numberOfReaders + ".");
            Dictionary<CounterType, int> counters = _sam.Reader.Sam.Counters;
            int held;
            counters.TryGetValue(CounterType.SNMPv3Config, out held);
            if (held < numberOfReaders)
                throw new ConfigCardProgrammerException(refusal, "The SAM holds " + held + " credit(s); " + numberOfReaders + " are needed.");
            counters[CounterType.SNMPv3Config] = held - numberOfReaders;
        }

        private static KeyValuePair<string, string> Item(string name, string value) { return new KeyValuePair<string, string>(name, value); }
    }
}
