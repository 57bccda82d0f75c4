// Stand-in for the maker's smart-card SDK: the SAM handle, its errors, and the SAM applet (hive file) reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ElbetoGlobal.Asn1.Messaging.Artemis;
using ElbetoGlobal.Asn1.Messaging.Artemis.Support;
using ElbetoGlobal.Smartcard;
using QuaroFen.Smartcard.CardEdge.Artemis.Interpreter;

namespace ElbetoGlobal.Asn1.Messaging.Artemis
{
    public static class ErrorCode
    {
        public enum EnumType
        {
            ReaderNotFound, NoCardInField, ApplicationNotFound, ObjectNotFound, SecurityStatusNotSatisfied, ConditionsNotSatisfied,
            AssemblyAlreadyExists, NoMoreCounterValues, ERROR_NO_SUITABLE_KEY_FOUND
        }
    }
}

namespace ElbetoGlobal.Asn1.Messaging.Artemis.Support
{
    /// <summary>An error reported by the SAM or the card.</summary>
    public class ArtemisMessageException : Exception
    {
        public ArtemisMessageException(ErrorCode.EnumType errorCode, string message) : base(errorCode + ": " + message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCode.EnumType ErrorCode { get; private set; }
    }
}

namespace ElbetoGlobal.Smartcard.CardEdge.Artemis
{
    /// <summary>An open handle on the SAM of one reader. Every handle on the same reader sees the same SAM and card.</summary>
    public class ArtemisSam : IDisposable
    {
        private bool _disposed;

        internal ArtemisSam(SimReader reader) { Reader = reader; }

        internal SimReader Reader { get; private set; }

        /// <summary>Incremented by Reset: secure sessions opened before it are over.</summary>
        internal int SessionEpoch { get; private set; }

        /// <summary>Opens the SAM of the named reader; an unknown reader is an ArtemisMessageException.</summary>
        public static ArtemisSam Open(string readerName)
        {
            lock (SimulatedEncoder.Sync)
            {
                return new SamWithSnmpSupport(SimulatedEncoder.FindReader(readerName));
            }
        }

        public string ReaderName { get { return Reader.Name; } }

        /// <summary>Ends every secure session and card selection made through this handle.</summary>
        public void Reset()
        {
            CheckOpen();
            SessionEpoch++;
        }

        public void Dispose()
        {
            if (!_disposed)
                SessionEpoch++;
            _disposed = true;
        }

        public StoreEntryInfo GetStoreEntryInfo(string oid)
        {
            lock (SimulatedEncoder.Sync)
            {
                SimKey key = FindKey(oid);
                return new StoreEntryInfo(key.Oid, (uint)key.Length, key.Description);
            }
        }

        /// <summary>True when the key is the SAM's secure-channel key (hex, case-insensitive).</summary>
        public bool Authenticate(string secureChannelKey)
        {
            CheckOpen();
            return string.Equals(secureChannelKey, Reader.Sam.SecureChannelKey, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Adds a key-store entry, or replaces the entry with the same OID.</summary>
        public void ImportKey(string oid, int keyLength, string description, string encryptedValue)
        {
            if (!Hex.IsHex(oid))
                throw new ArgumentException("A key OID is written in hex digits: \"" + oid + "\"", "oid");
            if (keyLength <= 0)
                throw new ArgumentOutOfRangeException("keyLength");
            lock (SimulatedEncoder.Sync)
            {
                CheckOpen();
                Reader.Sam.PutKey(oid, keyLength, description, encryptedValue);
            }
        }

        public List<AssemblyInfo> ListAssemblies()
        {
            lock (SimulatedEncoder.Sync)
            {
                CheckOpen();
                return Reader.Sam.Assemblies.ConvertAll(a => a.Clone());
            }
        }

        /// <summary>Installs an applet; one with the same name already there is an ArtemisMessageException (AssemblyAlreadyExists).</summary>
        public void UploadAssembly(AssemblyInfo assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");
            if (string.IsNullOrEmpty(assembly.Name) || assembly.Version == null)
                throw new ArgumentException("An assembly needs a name and a version.", "assembly");
            lock (SimulatedEncoder.Sync)
            {
                CheckOpen();
                if (Reader.Sam.Assemblies.Exists(a => string.Equals(a.Name, assembly.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new ArtemisMessageException(ErrorCode.EnumType.AssemblyAlreadyExists, "The SAM already holds " + assembly.Name + ".");
                Reader.Sam.Assemblies.Add(assembly.Clone());
            }
        }

        public void ClearNonEssentialAssemblies()
        {
            lock (SimulatedEncoder.Sync)
            {
                CheckOpen();
                Reader.Sam.Assemblies.RemoveAll(a => !a.Essential);
            }
        }

        internal void CheckOpen()
        {
            if (_disposed)
                throw new ObjectDisposedException("ArtemisSam");
        }

        /// <summary>The key-store entry; an absent one is an ArtemisMessageException. Call under Sync.</summary>
        internal SimKey FindKey(string oid)
        {
            CheckOpen();
            SimKey key = Reader.Sam.FindKey(oid);
            if (key == null)
                throw new ArtemisMessageException(ErrorCode.EnumType.ObjectNotFound, "The SAM key store holds no entry " + oid + ".");
            return key;
        }
    }

    public class SamWithSnmpSupport : ArtemisSam
    {
        internal SamWithSnmpSupport(SimReader reader) : base(reader) { }

        public string ChipSpecificEngineId
        {
            get
            {
                CheckOpen();
                return Reader.Sam.EngineId;
            }
        }
    }

    public class StoreEntryInfo
    {
        internal StoreEntryInfo(string oid, uint lengthOfValue, string description)
        {
            Oid = oid;
            LengthOfValue = lengthOfValue;
            Description = description;
        }

        public string Oid { get; private set; }
        public uint LengthOfValue { get; private set; }
        public string Description { get; private set; }
    }

    /// <summary>What a field scan found; the callers only check that the scan succeeds.</summary>
    public class CardInfo
    {
        internal CardInfo() { }
    }
}

namespace QuaroFen.Smartcard.CardEdge.Artemis.Interpreter
{
    /// <summary>A SAM applet.</summary>
    public class AssemblyInfo
    {
        public string Name { get; set; }
        public Version Version { get; set; }
        public bool Essential { get; set; }

        internal AssemblyInfo Clone()
        {
            return new AssemblyInfo { Name = Name, Version = Version, Essential = Essential };
        }
    }

    /// <summary>Reads a hive file: &lt;SamHive&gt;&lt;Assembly Name=".." Version="1.2.0.0" Essential="false" /&gt;...&lt;/SamHive&gt;.</summary>
    public class AssemblyConfigReader
    {
        public List<AssemblyInfo> Parse(string filePath)
        {
            var doc = new XmlDocument();
            doc.Load(filePath);
            if (doc.DocumentElement == null || doc.DocumentElement.Name != "SamHive")
                throw new InvalidDataException(filePath + ": the root element must be <SamHive>.");
            var assemblies = new List<AssemblyInfo>();
            foreach (XmlElement node in doc.DocumentElement.SelectNodes("Assembly"))
                assemblies.Add(ReadAssembly(node));
            if (assemblies.Count == 0)
                throw new InvalidDataException(filePath + ": the hive holds no <Assembly>.");
            return assemblies;
        }

        internal static AssemblyInfo ReadAssembly(XmlElement node)
        {
            string name = node.GetAttribute("Name").Trim();
            Version version;
            if (name.Length == 0 || !Version.TryParse(node.GetAttribute("Version"), out version))
                throw new InvalidDataException("<Assembly> needs a Name and a Version such as 1.2.0.0.");
            string essential = node.GetAttribute("Essential").Trim();
            return new AssemblyInfo { Name = name, Version = version, Essential = essential.Length > 0 && XmlConvert.ToBoolean(essential) };
        }
    }
}
