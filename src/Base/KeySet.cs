/*
 * Describes the key-set types the program knows and builds key sets from them. Two static tables,
 * keyed case-insensitively by type name, give each type's slots in display order and the key
 * lengths that type allows. A KeySet holds one KeySetItem per slot, and SetKey replaces the key of
 * a slot. Each item is written by its own Save, which hands it to the KeyDatabase it carries, so
 * changing a set in memory stores nothing until its items are saved.
 */
using System;
using System.Collections.Generic;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;

namespace ELBETO.UniversalProgrammer.Base
{
    /// <summary>
    /// One slot of a key-set type. Slots of one group sit next to each other and share a group
    /// name; MinimumOidLength is in hex characters (0 = no minimum).
    /// </summary>
    public class KeySetTypeItem
    {
        /// <summary>
        /// Internal, so slots come only from the type table built in KeySet.
        /// </summary>
        internal KeySetTypeItem(string keyTypeValue, string groupName, bool highlightKey, int minimumOidLength, string description)
        {
            KeyTypeValue = keyTypeValue;
            GroupName = groupName;
            HighlightKey = highlightKey;
            MinimumOidLength = minimumOidLength;
            Description = description;
        }

        /// <summary>
        /// The slot's KeyIdentifier name, e.g. SeosGdfMacKey.
        /// </summary>
        public string KeyTypeValue { get; private set; }
        /// <summary>
        /// Slots with the same GroupName stand next to each other in each list of BuildTypeTable.
        /// </summary>
        public string GroupName { get; private set; }
        /// <summary>
        /// Keeping the standard key in this slot is a security risk, so the screen warns.
        /// </summary>
        public bool HighlightKey { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// Example: 36 for every GDF and Integrator 0 slot of SEOS, so their OIDs need at least 36
        /// hex characters; 0 for every other slot.
        /// </summary>
        public int MinimumOidLength { get; private set; }
    }

    public interface IKeySetItem
    {
        string KeyOID { get; }
        string KeySetName { get; }
        string KeyTypeValue { get; }
        /// <summary>
        /// Writes the item into its key set in the key database.
        /// </summary>
        void Save();
    }

    /// <summary>
    /// The key chosen for one slot of a key set.
    /// </summary>
    public class KeySetItem : IKeySetItem
    {
        /// <summary>
        /// Empty or null means the slot holds no key; SaveKeySetItem stores null as empty, and
        /// FindOidsAcrossAllKeySets skips such items.
        /// </summary>
        public string KeyOID { get; set; }
        public string KeySetName { get; set; }
        public string KeySetTypeName { get; set; }
        /// <summary>
        /// Names the slot; Save requires this and KeySetName to be non-empty, and together with
        /// EngineID they locate the stored entry.
        /// </summary>
        public string KeyTypeValue { get; set; }
        public string EngineID { get; set; }

        /// <summary>
        /// The key database the item is saved to; set for items made by KeySet.SetKey or read
        /// from the database.
        /// </summary>
        internal IKeyManager KeyManager { get; set; }

        public void Save()
        {
            // Only a KeyDatabase can store the item; with another IKeyManager or none, Save
            // throws.
            KeyDatabase database = KeyManager as KeyDatabase;
            if (database == null)
                throw new InvalidOperationException("The key set item \"" + KeySetName + "\" / " + KeyTypeValue + " belongs to no key database.");
            database.SaveKeySetItem(this);
        }
    }

    /// <summary>
    /// A named set of keys of one key-set type, one key per slot, for one engine.
    /// </summary>
    public class KeySet
    {
        private const int GDF_MINIMUM_OID_LENGTH = 36;   // 18 bytes
        /// <summary>
        /// Built once, when the class is first used; the constant it reads is fixed at compile
        /// time, so the order of field initialisers does not matter.
        /// </summary>
        private static readonly IDictionary<string, List<KeySetTypeItem>> _keySetItemTypeTable = BuildTypeTable();
        /// <summary>
        /// Case-insensitive keys, so "desfire" finds the DESFire entry; e.g. DESFire allows 16- or
        /// 24-byte keys, MIFARE only 6.
        /// </summary>
        private static readonly IDictionary<string, int[]> _keySetTypeLengthTable = new SortedList<string, int[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "ConfigCard", new[] { 16 } },
            { "DESFire", new[] { 16, 24 } },
            { "iCLASS", new[] { 8, 16 } },
            { "MIFARE", new[] { 6 } },
            { "SEOS", new[] { 16 } }
        };

        private readonly IKeyManager _keyManager;
        private readonly string _engineId;
        /// <summary>
        /// Not readonly: the KeySetName setter changes it and passes it on to the items.
        /// </summary>
        private string _keySetName;

        public KeySet(IKeyManager keyManager, string keySetName, string engineId)
        {
            _keyManager = keyManager;
            _keySetName = keySetName;
            _engineId = engineId;
            // A set made here has no type until SetKeySetType, and until then SetKey accepts any
            // slot.
            KeySetItems = new List<IKeySetItem>();
        }

        /// <summary>
        /// A set over existing items; its type is the type of its first item.
        /// </summary>
        public KeySet(string keySetName, string engineId, List<IKeySetItem> items)
        {
            _keySetName = keySetName;
            _engineId = engineId;
            // A null list becomes empty, so KeySetItems is never null.
            KeySetItems = items ?? new List<IKeySetItem>();
            // Only a KeySetItem carries a type name; with an empty list or another IKeySetItem
            // first, the type stays null. This constructor leaves the key manager null, so items
            // that SetKey adds later carry none and their Save throws.
            KeySetItem first = KeySetItems.Count > 0 ? KeySetItems[0] as KeySetItem : null;
            if (first != null)
                KeySetTypeName = first.KeySetTypeName;
        }

        /// <summary>
        /// The slots of each key-set type, in display order, by type name.
        /// </summary>
        public static IDictionary<string, List<KeySetTypeItem>> KeySetItemTypeTable
        {
            get { return _keySetItemTypeTable; }
        }

        /// <summary>
        /// The key lengths (bytes) that each key-set type allows, by type name.
        /// </summary>
        public static IDictionary<string, int[]> KeySetTypeLengthTable
        {
            get { return _keySetTypeLengthTable; }
        }

        /// <summary>
        /// Renaming the set renames its items.
        /// </summary>
        public string KeySetName
        {
            get { return _keySetName; }
            set
            {
                // Items of other IKeySetItem types keep their old name. Nothing is written here,
                // and a later Save of the items creates a set under the new name while the old set
                // stays in the file.
                _keySetName = value;
                foreach (IKeySetItem item in KeySetItems)
                {
                    KeySetItem keySetItem = item as KeySetItem;
                    if (keySetItem != null)
                        keySetItem.KeySetName = value;
                }
            }
        }

        /// <summary>
        /// Set by SetKeySetType or taken from the first item; null until then.
        /// </summary>
        public string KeySetTypeName { get; private set; }

        public List<IKeySetItem> KeySetItems { get; private set; }

        public void SetKeySetType(string keySetTypeName)
        {
            // The check is case-insensitive, so "seos" passes and is stored exactly as given.
            if (keySetTypeName == null || !KeySetItemTypeTable.ContainsKey(keySetTypeName))
                throw new ArgumentException("Unknown key set type \"" + keySetTypeName + "\".", "keySetTypeName");
            KeySetTypeName = keySetTypeName;
        }

        /// <summary>
        /// Puts the key into the slot, replacing the slot's earlier key. The slot must belong to the
        /// set's type once a type is set.
        /// </summary>
        public void SetKey(string keyTypeValue, Key key)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            // Example: in a SEOS set, SeosSoAdfReadKey is accepted and SnmpPrivacyKey throws; slot
            // names compare case-sensitively.
            if (KeySetTypeName != null && !KeySetItemTypeTable[KeySetTypeName].Exists(slot => slot.KeyTypeValue == keyTypeValue))
                throw new ArgumentException("Key set type " + KeySetTypeName + " has no slot " + keyTypeValue + ".", "keyTypeValue");

            // Removing first keeps one item per slot; the new item goes to the end, so list order
            // follows the order of changes, not slot order.
            KeySetItems.RemoveAll(item => item.KeyTypeValue == keyTypeValue);
            // The item takes the set's current name and type and this set's key manager, so its
            // own Save can write it; nothing is saved here.
            KeySetItems.Add(new KeySetItem
            {
                KeyOID = key.OID,
                KeySetName = KeySetName,
                KeySetTypeName = KeySetTypeName,
                KeyTypeValue = keyTypeValue,
                EngineID = _engineId,
                KeyManager = _keyManager
            });
        }

        private static IDictionary<string, List<KeySetTypeItem>> BuildTypeTable()
        {
            // Ordinal case-insensitive keys, so lookups ignore case and enumeration runs
            // ConfigCard, DESFire, iCLASS, MIFARE, SEOS.
            SortedList<string, List<KeySetTypeItem>> table = new SortedList<string, List<KeySetTypeItem>>(StringComparer.OrdinalIgnoreCase);
            // nameof gives the member name as text, e.g. "SnmpAuthenticationKey", the same text
            // KeyIdentifier.ToString gives and FindOid compares.
            table.Add("ConfigCard", new List<KeySetTypeItem>
            {
                new KeySetTypeItem(nameof(KeyIdentifier.SnmpAuthenticationKey), "SNMP", true, 0, "Authenticates configuration cards to the readers (SNMPv3 authentication)."),
                new KeySetTypeItem(nameof(KeyIdentifier.SnmpPrivacyKey), "SNMP", true, 0, "Encrypts the settings that configuration cards carry to the readers (SNMPv3 privacy).")
            });
            table.Add("DESFire", new List<KeySetTypeItem>
            {
                new KeySetTypeItem(nameof(KeyIdentifier.DesfireSoApplicationAuthenticationKey0), "DESFire SO", false, 0, "DESFire SO application key 0 (application master key)."),
                new KeySetTypeItem(nameof(KeyIdentifier.DesfireSoApplicationAuthenticationKey1), "DESFire SO", false, 0, "DESFire SO application key 1 (read)."),
                new KeySetTypeItem(nameof(KeyIdentifier.DesfireSoApplicationAuthenticationKey2), "DESFire SO", false, 0, "DESFire SO application key 2 (write)."),
                new KeySetTypeItem(nameof(KeyIdentifier.DesfireSoApplicationAuthenticationKey3), "DESFire SO", false, 0, "DESFire SO application key 3 (change).")
            });
            // SO Encryption is the only highlighted iCLASS slot.
            table.Add("iCLASS", new List<KeySetTypeItem>
            {
                new KeySetTypeItem(nameof(KeyIdentifier.IclassLegacyApplicationAccessKey), "iCLASS Legacy", false, 0, "Authenticates the legacy iCLASS application."),
                new KeySetTypeItem(nameof(KeyIdentifier.IclassLegacyApplicationEncryptionKey), "iCLASS Legacy", false, 0, "Encrypts the data of the legacy iCLASS application."),
                new KeySetTypeItem(nameof(KeyIdentifier.IclassSecurityObjectAccessKey), "iCLASS SO", false, 0, "Administers the iCLASS SO area (authentication only)."),
                new KeySetTypeItem(nameof(KeyIdentifier.SecurityObjectEncryptionKey), "SO Encryption", true, 0, "Encrypts the SO (16-byte keys only).")
            });
            table.Add("MIFARE", new List<KeySetTypeItem>
            {
                new KeySetTypeItem(nameof(KeyIdentifier.MifareMadApplicationAccessKeyB), "MIFARE MAD", false, 0, "Key B of the MIFARE MAD sector."),
                new KeySetTypeItem(nameof(KeyIdentifier.MifareGenuineSecurityObjectAccessKeyA), "MIFARE SO", false, 0, "Key A of the MIFARE SO sectors."),
                new KeySetTypeItem(nameof(KeyIdentifier.MifareGenuineSecurityObjectAccessKeyB), "MIFARE SO", false, 0, "Key B of the MIFARE SO sectors.")
            });
            // SEOS has four groups: GDF and Integrator 0 need OIDs of GDF_MINIMUM_OID_LENGTH
            // characters, SO ADF holds the two highlighted slots, and SO ADF OID is a slot of its
            // own.
            table.Add("SEOS", new List<KeySetTypeItem>
            {
                new KeySetTypeItem(nameof(KeyIdentifier.SeosGdfEncryptionKey), "GDF", false, GDF_MINIMUM_OID_LENGTH, "SEOS GDF private API encryption key."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosGdfMacKey), "GDF", false, GDF_MINIMUM_OID_LENGTH, "SEOS GDF MAC and privacy key."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosDesfireAuthenticateDesAesKey), "GDF", false, GDF_MINIMUM_OID_LENGTH, "SEOS GDF authentication key."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosGdfIntegratorChangeKey), "GDF", false, GDF_MINIMUM_OID_LENGTH, "SEOS integrator change key."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosGdfIntegrator0EncryptionKey), "Integrator 0", false, GDF_MINIMUM_OID_LENGTH, "SEOS integrator 0 private (encryption) key."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosGdfIntegrator0MacKey), "Integrator 0", false, GDF_MINIMUM_OID_LENGTH, "SEOS integrator 0 MAC key."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosGdfIntegrator0AuthKey), "Integrator 0", false, GDF_MINIMUM_OID_LENGTH, "SEOS integrator 0 authentication key."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosSoAdfEncryptionKeyA), "SO ADF", true, 0, "SEOS SO ADF encryption key."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosSoAdfMacKeyA), "SO ADF", true, 0, "SEOS SO ADF MAC and privacy key."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosSoAdfReadKey), "SO ADF", false, 0, "SEOS ADF read key."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosSoAdfWriteKey), "SO ADF", false, 0, "SEOS ADF write key."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosSoAdfChangeKey), "SO ADF", false, 0, "SEOS ADF admin key (admin, read and write)."),
                new KeySetTypeItem(nameof(KeyIdentifier.SeosSoAdfOid), "SO ADF OID", false, 0, "The OID of the SEOS SO ADF (any custom key may name it).")
            });
            return table;
        }
    }
}
