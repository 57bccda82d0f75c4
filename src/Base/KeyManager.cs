/*
 * Keeps the program's key records in one XML file and hands them out as objects: custom keys, the
 * known keys of each engine and configuration, and key-set items. Every lookup loads the whole
 * document and builds fresh objects from its elements, so results are snapshots that do not follow
 * later changes to the file. Changes go back through those objects: CustomKey.Save and Delete,
 * KnownKey.DeleteElbetoKeyFromDatabase and KeySetItem.Save call internal KeyDatabase methods,
 * which route each edit through Update. Matching is by string equality of attributes, and a
 * missing attribute reads as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;

namespace ELBETO.UniversalProgrammer.Base
{
    /// <summary>
    /// The key database: custom keys, the known (ELBETO) keys of each engine by configuration
    /// and key identifier, and the key sets.
    /// </summary>
    public interface IKeyManager
    {
        /// <summary>
        /// Same lookup as the string overload below, by the name that KeyIdentifier.ToString gives.
        /// </summary>
        IKnownKey FindOid(string engineId, string configuration, KeyIdentifier keyIdentifier);
        /// <summary>
        /// The known key of that engine, configuration and key identifier name; null if none.
        /// </summary>
        IKnownKey FindOid(string engineId, string configuration, string keyIdentifierName);
        /// <summary>
        /// The configurations of that engine that hold the key, in file order, each once.
        /// </summary>
        List<string> GetConfiguration(string engineId, string keyIdentifierName);
        /// <summary>
        /// As above; with filterByKeyLength only keys of exactly keyLength bytes count.
        /// </summary>
        List<string> GetConfiguration(string engineId, string keyIdentifierName, bool filterByKeyLength, int keyLength);
        /// <summary>
        /// Every custom key in the database, of all engines, in file order.
        /// </summary>
        IList<ICustomKey> GetCustomKeys();
        /// <summary>
        /// Every known key whose EngineID equals engineId, in file order.
        /// </summary>
        IList<IKnownKey> ListAllKnownKeys(string engineId);
        /// <summary>
        /// A new custom key, written to the database only by its Save.
        /// </summary>
        ICustomKey CreateCustomKey();
        /// <summary>
        /// Null when that engine holds no custom key with the label.
        /// </summary>
        ICustomKey GetCustomKeyByLabel(string engineId, string label);
        /// <summary>
        /// The key OIDs of every key set of that type for that engine, each once.
        /// </summary>
        List<string> FindOidsAcrossAllKeySets(string engineId, string keySetTypeName);
        /// <summary>
        /// The items of every key set of that engine (what KeySetForm takes as existing key sets).
        /// </summary>
        IList<KeySetItem> ListKeySetItems(string engineId);
    }

    public interface ICustomKey
    {
        string OID { get; set; }
        string EngineID { get; set; }
        string Label { get; set; }
        int KeyLength { get; set; }
        /// <summary>
        /// The key value as encrypted for export; empty for a key that only lives on its SAM.
        /// </summary>
        string EncryptedKey { get; set; }
        bool KeyLoaded { get; set; }
        /// <summary>
        /// Adds the key, or replaces the entry with the same OID and engine ID.
        /// </summary>
        void Save();
        /// <summary>
        /// Removes the entry with the same OID and engine ID; when there is none, nothing changes.
        /// </summary>
        void Delete();
    }

    public interface IKnownKey
    {
        string OID { get; }
        string EngineID { get; }
        string Configuration { get; }
        /// <summary>
        /// The KeyIdentifier name, e.g. SNMP_AUTHENTICATION_KEY.
        /// </summary>
        string KeyIdentifierName { get; }
        string DisplayName { get; }
        int KeyLength { get; }
        /// <summary>
        /// Removes the entries whose engine ID, configuration, key identifier and OID all equal
        /// this key's.
        /// </summary>
        void DeleteElbetoKeyFromDatabase();
    }

    /// <summary>
    /// IKeyManager over KeyDatabase.xml. Every call reads the file, and every change reads,
    /// edits and writes it under one lock, so several threads and instances can share it.
    /// </summary>
    internal class KeyDatabase : IKeyManager
    {
        /// <summary>
        /// Root element name passed to XmlStore.Load on every read and update.
        /// </summary>
        private const string ROOT = "KeyDatabase";
        /// <summary>
        /// Static, so every KeyDatabase in the process takes the same lock, whatever its path.
        /// </summary>
        private static readonly object _sync = new object();
        /// <summary>
        /// The database file, fixed for the life of the instance.
        /// </summary>
        private readonly string _path;

        internal KeyDatabase(string path)
        {
            _path = path;
        }

        public IKnownKey FindOid(string engineId, string configuration, KeyIdentifier keyIdentifier)
        {
            // For an enum, ToString gives the member name, e.g. KeyIdentifier.SnmpPrivacyKey
            // becomes "SnmpPrivacyKey", which is then compared with the KeyIdentifier attribute.
            return FindOid(engineId, configuration, keyIdentifier.ToString());
        }

        public IKnownKey FindOid(string engineId, string configuration, string keyIdentifierName)
        {
            // Returns the first match in file order; a later entry with the same configuration and
            // identifier is never reached.
            foreach (KnownKey key in ReadKnownKeys(engineId))
            {
                if (key.Configuration == configuration && key.KeyIdentifierName == keyIdentifierName)
                    return key;
            }
            return null;
        }

        public List<string> GetConfiguration(string engineId, string keyIdentifierName)
        {
            // Without the filter keyLength is ignored, so the 0 here means no length.
            return GetConfiguration(engineId, keyIdentifierName, false, 0);
        }

        public List<string> GetConfiguration(string engineId, string keyIdentifierName, bool filterByKeyLength, int keyLength)
        {
            List<string> configurations = new List<string>();
            foreach (KnownKey key in ReadKnownKeys(engineId))
            {
                // Example: entries (A, SNMP, 16), (B, SNMP, 32), (A, SNMP, 16) give [A, B]
                // unfiltered and [A] with keyLength 16; the Contains check drops the second A and
                // keeps first-seen order.
                if (key.KeyIdentifierName == keyIdentifierName && (!filterByKeyLength || key.KeyLength == keyLength)
                    && !configurations.Contains(key.Configuration))
                {
                    configurations.Add(key.Configuration);
                }
            }
            return configurations;
        }

        public IList<ICustomKey> GetCustomKeys()
        {
            List<ICustomKey> keys = new List<ICustomKey>();
            XmlDocument doc = Read();
            // Each element becomes a new CustomKey tied to this database, so its Save and Delete
            // write back to this file.
            foreach (XmlElement e in XmlStore.Children(Section(doc, "CustomKeys"), "CustomKey"))
            {
                keys.Add(new CustomKey(this)
                {
                    OID = e.GetAttribute("OID"),
                    EngineID = e.GetAttribute("EngineID"),
                    Label = e.GetAttribute("Label"),
                    KeyLength = XmlStore.IntAttribute(e, "KeyLength"),
                    EncryptedKey = e.GetAttribute("EncryptedKey"),
                    KeyLoaded = XmlStore.BoolAttribute(e, "KeyLoaded")
                });
            }
            return keys;
        }

        public IList<IKnownKey> ListAllKnownKeys(string engineId)
        {
            // A new list, so callers may change it without affecting anything else; every call
            // reads the file again.
            return new List<IKnownKey>(ReadKnownKeys(engineId));
        }

        public ICustomKey CreateCustomKey()
        {
            // Not written to the file until Save, which needs a non-empty OID.
            return new CustomKey(this);
        }

        public ICustomKey GetCustomKeyByLabel(string engineId, string label)
        {
            // Reads the whole file on each call; the first key with that engine ID and label wins,
            // and labels compare case-sensitively.
            foreach (ICustomKey key in GetCustomKeys())
            {
                if (key.EngineID == engineId && key.Label == label)
                    return key;
            }
            return null;
        }

        public List<string> FindOidsAcrossAllKeySets(string engineId, string keySetTypeName)
        {
            List<string> oids = new List<string>();
            foreach (KeySetItem item in ListKeySetItems(engineId))
            {
                // An empty KeyOID is what SaveKeySetItem writes for a null one; such items are
                // skipped, and each OID is kept once, in first-seen order.
                if (item.KeySetTypeName == keySetTypeName && !string.IsNullOrEmpty(item.KeyOID) && !oids.Contains(item.KeyOID))
                    oids.Add(item.KeyOID);
            }
            return oids;
        }

        public IList<KeySetItem> ListKeySetItems(string engineId)
        {
            List<KeySetItem> items = new List<KeySetItem>();
            XmlDocument doc = Read();
            foreach (XmlElement set in XmlStore.Children(Section(doc, "KeySets"), "KeySet"))
            {
                // GetAttribute returns an empty string for a missing attribute, so a null engineId
                // matches no set.
                if (set.GetAttribute("EngineID") != engineId)
                    continue;
                foreach (XmlElement e in XmlStore.Children(set, "Item"))
                {
                    // Set name and type come from the parent KeySet element and are repeated on
                    // each item; KeyManager = this lets the item's Save write back to this file.
                    items.Add(new KeySetItem
                    {
                        EngineID = engineId,
                        KeySetName = set.GetAttribute("Name"),
                        KeySetTypeName = set.GetAttribute("Type"),
                        KeyTypeValue = e.GetAttribute("KeyTypeValue"),
                        KeyOID = e.GetAttribute("KeyOID"),
                        KeyManager = this
                    });
                }
            }
            return items;
        }

        internal void SaveCustomKey(CustomKey key)
        {
            // Entries are found by OID plus engine ID, so without an OID a later Save could not
            // find the entry to replace it.
            if (string.IsNullOrEmpty(key.OID))
                throw new InvalidOperationException("A custom key needs an OID before it is saved.");
            Update(doc =>
            {
                XmlElement section = Section(doc, "CustomKeys");
                // An existing entry is updated in place and keeps its position; a new one is
                // appended at the end of the section.
                XmlElement e = FindCustomKeyElement(section, key.OID, key.EngineID);
                if (e == null)
                {
                    e = doc.CreateElement("CustomKey");
                    section.AppendChild(e);
                }
                e.SetAttribute("OID", key.OID);
                // Nulls are stored as empty strings, and FindCustomKeyElement maps a null engine
                // ID the same way, so a key saved with no engine ID is found again.
                e.SetAttribute("EngineID", key.EngineID ?? string.Empty);
                e.SetAttribute("Label", key.Label ?? string.Empty);
                e.SetAttribute("KeyLength", key.KeyLength.ToString());
                e.SetAttribute("EncryptedKey", key.EncryptedKey ?? string.Empty);
                // XmlConvert writes the XML forms "true" and "false".
                e.SetAttribute("KeyLoaded", XmlConvert.ToString(key.KeyLoaded));
            });
        }

        internal void DeleteCustomKey(CustomKey key)
        {
            Update(doc =>
            {
                // Deleting a key that is not in the file changes nothing, but the file is still
                // written again.
                XmlElement e = FindCustomKeyElement(Section(doc, "CustomKeys"), key.OID, key.EngineID);
                if (e != null)
                    e.ParentNode.RemoveChild(e);
            });
        }

        internal void DeleteKnownKey(KnownKey key)
        {
            Update(doc =>
            {
                foreach (XmlElement e in XmlStore.Children(Section(doc, "KnownKeys"), "KnownKey"))
                {
                    // All four attributes must match, so a known key with the same OID under
                    // another configuration stays.
                    if (e.GetAttribute("EngineID") == key.EngineID && e.GetAttribute("Configuration") == key.Configuration
                        && e.GetAttribute("KeyIdentifier") == key.KeyIdentifierName && e.GetAttribute("OID") == key.OID)
                    {
                        e.ParentNode.RemoveChild(e);
                    }
                }
            });
        }

        /// <summary>
        /// Writes the item into its key set (engine ID + set name), creating the set when needed
        /// and replacing the item of the same slot.
        /// </summary>
        internal void SaveKeySetItem(KeySetItem item)
        {
            if (string.IsNullOrEmpty(item.KeySetName) || string.IsNullOrEmpty(item.KeyTypeValue))
                throw new InvalidOperationException("A key set item needs a key set name and a key type before it is saved.");
            Update(doc =>
            {
                XmlElement section = Section(doc, "KeySets");
                // Sets are matched by engine ID and name; the loop does not stop, so if several
                // match, the last one in the file is used.
                XmlElement set = null;
                foreach (XmlElement e in XmlStore.Children(section, "KeySet"))
                {
                    if (e.GetAttribute("EngineID") == (item.EngineID ?? string.Empty) && e.GetAttribute("Name") == item.KeySetName)
                        set = e;
                }
                if (set == null)
                {
                    set = doc.CreateElement("KeySet");
                    set.SetAttribute("Name", item.KeySetName);
                    set.SetAttribute("EngineID", item.EngineID ?? string.Empty);
                    section.AppendChild(set);
                }
                // An item without a type leaves the set's stored Type as it was, and a new set has
                // no Type attribute until an item brings one.
                if (!string.IsNullOrEmpty(item.KeySetTypeName))
                    set.SetAttribute("Type", item.KeySetTypeName);

                XmlElement itemElement = null;
                foreach (XmlElement e in XmlStore.Children(set, "Item"))
                {
                    // A slot is identified by KeyTypeValue within its set; as above, the last
                    // matching item wins.
                    if (e.GetAttribute("KeyTypeValue") == item.KeyTypeValue)
                        itemElement = e;
                }
                if (itemElement == null)
                {
                    itemElement = doc.CreateElement("Item");
                    itemElement.SetAttribute("KeyTypeValue", item.KeyTypeValue);
                    set.AppendChild(itemElement);
                }
                // A null KeyOID is stored as empty, which keeps the slot element but with no key.
                itemElement.SetAttribute("KeyOID", item.KeyOID ?? string.Empty);
            });
        }

        private List<KnownKey> ReadKnownKeys(string engineId)
        {
            List<KnownKey> keys = new List<KnownKey>();
            XmlDocument doc = Read();
            foreach (XmlElement e in XmlStore.Children(Section(doc, "KnownKeys"), "KnownKey"))
            {
                if (e.GetAttribute("EngineID") != engineId)
                    continue;
                // Missing attributes arrive as empty strings; KnownKey then builds the display
                // name from the identifier.
                keys.Add(new KnownKey(this, e.GetAttribute("OID"), engineId, e.GetAttribute("Configuration"),
                                      e.GetAttribute("KeyIdentifier"), e.GetAttribute("DisplayName"), XmlStore.IntAttribute(e, "KeyLength")));
            }
            return keys;
        }

        private static XmlElement FindCustomKeyElement(XmlElement section, string oid, string engineId)
        {
            foreach (XmlElement e in XmlStore.Children(section, "CustomKey"))
            {
                // OIDs compare case-sensitively; a null engineId matches an entry whose EngineID
                // is empty or absent.
                if (e.GetAttribute("OID") == oid && e.GetAttribute("EngineID") == (engineId ?? string.Empty))
                    return e;
            }
            return null;
        }

        private static XmlElement Section(XmlDocument doc, string name)
        {
            return XmlStore.Child(doc.DocumentElement, name);
        }

        private XmlDocument Read()
        {
            lock (_sync)
            {
                // The lock keeps a read from running while another thread of the process is inside
                // Update.
                return XmlStore.Load(_path, ROOT);
            }
        }

        private void Update(Action<XmlDocument> change)
        {
            lock (_sync)
            {
                // Load, change and save run under one lock, so two concurrent changes cannot both
                // load the same old content and have one save overwrite the other's edit.
                XmlDocument doc = XmlStore.Load(_path, ROOT);
                change(doc);
                XmlStore.Save(doc, _path);
            }
        }
    }

    internal class CustomKey : ICustomKey
    {
        private readonly KeyDatabase _database;

        internal CustomKey(KeyDatabase database)
        {
            _database = database;
            // EncryptedKey starts empty rather than null; the other strings start null, and Save
            // stores them as empty.
            EncryptedKey = string.Empty;
        }

        public string OID { get; set; }
        public string EngineID { get; set; }
        public string Label { get; set; }
        public int KeyLength { get; set; }
        public string EncryptedKey { get; set; }
        public bool KeyLoaded { get; set; }

        public void Save()
        {
            _database.SaveCustomKey(this);
        }

        public void Delete()
        {
            _database.DeleteCustomKey(this);
        }

        public override string ToString()
        {
            // A null label shows as an empty string.
            return Label ?? string.Empty;
        }
    }

    internal class KnownKey : IKnownKey
    {
        private readonly KeyDatabase _database;

        internal KnownKey(KeyDatabase database, string oid, string engineId, string configuration, string keyIdentifierName, string displayName, int keyLength)
        {
            _database = database;
            OID = oid;
            EngineID = engineId;
            Configuration = configuration;
            KeyIdentifierName = keyIdentifierName;
            // Example: with no display name, SNMP_AUTHENTICATION_KEY shows as "SNMP AUTHENTICATION
            // KEY"; a name without underscores is shown unchanged.
            DisplayName = string.IsNullOrEmpty(displayName) ? keyIdentifierName.Replace('_', ' ') : displayName;
            KeyLength = keyLength;
        }

        public string OID { get; private set; }
        public string EngineID { get; private set; }
        public string Configuration { get; private set; }
        public string KeyIdentifierName { get; private set; }
        public string DisplayName { get; private set; }
        public int KeyLength { get; private set; }

        public void DeleteElbetoKeyFromDatabase()
        {
            _database.DeleteKnownKey(this);
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
