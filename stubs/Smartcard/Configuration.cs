// Stand-in for the maker's smart-card SDK: reader-configuration items, key identifiers and the SAM key-store browser.
using System;
using System.Collections.Generic;
using ElbetoGlobal.Smartcard;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;

namespace ElbetoGlobal.Smartcard.Reader.Artemis.Configuration
{
    /// <summary>Reader LED colours (the value is written as one byte).</summary>
    /// <summary>Reader LED colours (the value is written as one byte).</summary>
    public enum LedColor { Off = 0, Red = 1, Green = 2, Amber = 3, Blue = 4 }

    public enum CounterType { SNMPv3Config }

    public enum ConfigurationMode { Unprotected, DoD }

    public enum KeyIdentifier
    {
        // Keys a configuration card points the reader at
        SNMP_AUTHENTICATION_KEY, SNMP_PRIVACY_KEY, ICLASS_LEGACY_APP_APPLICATION_AUTHENTICATION_KEY, ICLASS_LEGACY_APP_ENCRYPTION_KEY,
        ICLASS_LEGACY_APP_DIVERSIFICATION_KEY, MIFARE_ELBETO_APP_PUBLIC_KEY, DESFIRE_ELBETO_APP_PUBLIC_KEY, MIFARE_SO_APP_PUBLIC_KEY,
        SEOS_ELBETO_APP_SCP_MASTER_TAG_KEY, SEOS_ELBETO_APP_SCP_CONFIG_MESSAGE_KEY, SEOS_ELBETO_APP_SCP_ICE_INTERNAL_AUTHENTICATE_KEY,
        SEOS_ELBETO_APP_SCP_MODE_ID,
        // The key-set kind of configuration cards
        ConfigCard,
        // Key-set slots
        DesfireSoApplicationAuthenticationKey0, DesfireSoApplicationAuthenticationKey1, DesfireSoApplicationAuthenticationKey2,
        DesfireSoApplicationAuthenticationKey3, IclassLegacyApplicationAccessKey, IclassLegacyApplicationEncryptionKey,
        IclassSecurityObjectAccessKey, MifareMadApplicationAccessKeyB, MifareGenuineSecurityObjectAccessKeyA,
        MifareGenuineSecurityObjectAccessKeyB, SecurityObjectEncryptionKey, SeosGdfEncryptionKey, SeosGdfMacKey,
        SeosDesfireAuthenticateDesAesKey, SeosGdfIntegratorChangeKey, SeosGdfIntegrator0EncryptionKey, SeosGdfIntegrator0MacKey,
        SeosGdfIntegrator0AuthKey, SeosSoAdfEncryptionKeyA, SeosSoAdfMacKeyA, SeosSoAdfReadKey, SeosSoAdfWriteKey, SeosSoAdfChangeKey,
        SeosSoAdfOid, SnmpAuthenticationKey, SnmpPrivacyKey
    }

    /// <summary>One setting written onto a configuration card: an OID and its hex value.</summary>
    public class ConfigurationItem
    {
        public ConfigurationItem(string oid, string value) : this(oid, value, "Configuration item")
        {
        }

        protected ConfigurationItem(string oid, string value, string description)
        {
            Oid = oid;
            Value = value ?? string.Empty;
            Description = description;
        }

        public string Oid { get; private set; }
        public string Value { get; private set; }
        public string Description { get; private set; }
    }

    /// <summary>Tells the reader which key (by OID) a setting such as a data map uses.</summary>
    public class KeyReferenceConfigurationItem : ConfigurationItem
    {
        public KeyReferenceConfigurationItem(string keyRefOid, string keyOid) : base(keyRefOid, keyOid, "Key reference")
        {
        }
    }

    /// <summary>A key (by OID) that the card makes the reader use; it must be in the SAM's key store.</summary>
    public class KeyConfigurationItem
    {
        public KeyConfigurationItem(string oid) { Oid = oid; }
        public KeyConfigurationItem(string oid, KeyIdentifier keyIdentifier) : this(oid) { Identifier = keyIdentifier; }

        public string Oid { get; private set; }
        internal KeyIdentifier? Identifier { get; private set; }
    }

    public class SNMPAuthenticationKeyConfigurationItem
    {
        public SNMPAuthenticationKeyConfigurationItem(string oid) { Oid = oid; }
        public string Oid { get; private set; }
    }

    public class SNMPPrivacyKeyConfigurationItem
    {
        public SNMPPrivacyKeyConfigurationItem(string oid) { Oid = oid; }
        public string Oid { get; private set; }
    }

    /// <summary>Browses the SAM's key store.</summary>
    public class ConfigurationManager : IDisposable
    {
        private readonly ArtemisSam _sam;

        public ConfigurationManager(ArtemisSam sam)
        {
            if (sam == null)
                throw new ArgumentNullException("sam");
            _sam = sam;
        }

        public ConfigurationMode ConfigurationMode { get; set; }

        /// <summary>The key-store OIDs that start with the prefix, in store order.</summary>
        public List<string> EnumerateOIDs(string parentOid)
        {
            lock (SimulatedEncoder.Sync)
            {
                _sam.CheckOpen();
                var oids = new List<string>();
                foreach (SimKey key in _sam.Reader.Sam.Keys)
                    if (key.Oid.StartsWith(parentOid ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                        oids.Add(key.Oid);
                return oids;
            }
        }

        /// <summary>The entry's description; an absent entry, or one without a description, is an ArtemisMessageException.</summary>
        public string GetKeyDescription(string oid)
        {
            lock (SimulatedEncoder.Sync)
            {
                SimKey key = _sam.FindKey(oid);
                if (key.Description.Length == 0)
                    throw new Asn1.Messaging.Artemis.Support.ArtemisMessageException(Asn1.Messaging.Artemis.ErrorCode.EnumType.ObjectNotFound,
                        "Key " + oid + " has no description.");
                return key.Description;
            }
        }

        public void Dispose() { }
    }
}
