// Stand-in for the maker's smart-card SDK: the simulated encoder (readers, SAMs, cards) whose state comes from one XML file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using ElbetoGlobal.Asn1.Messaging.Artemis;
using ElbetoGlobal.Asn1.Messaging.Artemis.Support;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;
using QuaroFen.Smartcard.CardEdge.Artemis.Interpreter;

[assembly: InternalsVisibleTo("ELBETO.UniversalProgrammer.Tests")]

namespace ElbetoGlobal.Smartcard
{
    /// <summary>
    /// The encoders attached to this machine, simulated. The state is read lazily from the XML file named by StateFile
    /// and lives in memory for the rest of the run (it is never written back). SAM credit counters always start at 0.
    /// </summary>
    public static class SimulatedEncoder
    {
        /// <summary>The applet version a card gets when an applet is loaded; an older one needs reloading.</summary>
        internal const int CurrentAppletVersion = 2;

        private const string StateFileSetting = "SimulatedEncoderFile";
        private const string DefaultStateFileName = "SimulatedEncoder.xml";

        internal static readonly object Sync = new object();
        private static string _stateFile;
        private static List<SimReader> _readers;

        /// <summary>
        /// Path of the encoder XML. Default: appSettings "SimulatedEncoderFile" (relative to the application base
        /// directory), else SimulatedEncoder.xml in that directory. Setting it drops the state held in memory.
        /// </summary>
        public static string StateFile
        {
            get
            {
                lock (Sync)
                {
                    if (_stateFile == null)
                    {
                        string configured = System.Configuration.ConfigurationManager.AppSettings[StateFileSetting];
                        _stateFile = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                            string.IsNullOrEmpty(configured) ? DefaultStateFileName : configured));
                    }
                    return _stateFile;
                }
            }
            set
            {
                lock (Sync)
                {
                    _stateFile = value;
                    _readers = null;
                }
            }
        }

        /// <summary>Reader names in file order.</summary>
        public static List<string> ListReaders()
        {
            lock (Sync)
            {
                return Readers.ConvertAll(r => r.Name);
            }
        }

        /// <summary>Sets the SAM's SNMPv3Config credit counter. Only tests may do this: credits are otherwise bought.</summary>
        internal static void SetCredits(string readerName, int credits)
        {
            if (credits < 0)
                throw new ArgumentOutOfRangeException("credits");
            lock (Sync)
            {
                FindReader(readerName).Sam.Counters[CounterType.SNMPv3Config] = credits;
            }
        }

        /// <summary>What PersonalizeMedia last wrote onto the card on the reader (name/value pairs), or null with no card.</summary>
        internal static List<KeyValuePair<string, string>> ReadCard(string readerName)
        {
            lock (Sync)
            {
                SimCard card = FindReader(readerName).Card;
                return card == null ? null : new List<KeyValuePair<string, string>>(card.Items);
            }
        }

        /// <summary>The reader of that name; an unknown name is an ArtemisMessageException. Call under Sync.</summary>
        internal static SimReader FindReader(string readerName)
        {
            SimReader reader = Readers.Find(r => string.Equals(r.Name, readerName, StringComparison.Ordinal));
            if (reader == null)
                throw new ArtemisMessageException(ErrorCode.EnumType.ReaderNotFound, "No encoder named \"" + readerName + "\" is attached.");
            return reader;
        }

        private static List<SimReader> Readers { get { return _readers ?? (_readers = Load(StateFile)); } }

        private static List<SimReader> Load(string path)
        {
            var readers = new List<SimReader>();
            if (!File.Exists(path))
            {
                // Like an encoder that is not plugged in: no readers at all.
                Trace.TraceWarning("Simulated encoder file not found: {0}", path);
                return readers;
            }

            var doc = new XmlDocument();
            doc.Load(path);
            if (doc.DocumentElement == null || doc.DocumentElement.Name != "SimulatedEncoder")
                throw new InvalidDataException(path + ": the root element must be <SimulatedEncoder>.");

            foreach (XmlElement readerNode in doc.DocumentElement.SelectNodes("Reader"))
            {
                var reader = new SimReader { Name = Required(readerNode, "Name") };
                if (readers.Exists(r => r.Name == reader.Name))
                    throw new InvalidDataException(path + ": reader \"" + reader.Name + "\" appears twice.");

                var samNode = readerNode.SelectSingleNode("Sam") as XmlElement;
                if (samNode == null)
                    throw new InvalidDataException(path + ": reader \"" + reader.Name + "\" has no <Sam>.");
                reader.Sam = new SimSam
                {
                    EngineId = RequiredHex(samNode, "EngineId"),
                    SecureChannelKey = RequiredHex(samNode, "SecureChannelKey")
                };
                reader.Sam.Counters[CounterType.SNMPv3Config] = 0;

                foreach (XmlElement keyNode in samNode.SelectNodes("Key"))
                {
                    int length = ParseInt(keyNode, "Length", null);
                    if (length <= 0)
                        throw new InvalidDataException(path + ": key Length must be positive.");
                    reader.Sam.PutKey(RequiredHex(keyNode, "Oid"), length, keyNode.GetAttribute("Description"), null);
                }

                foreach (XmlElement asmNode in samNode.SelectNodes("Assembly"))
                    reader.Sam.Assemblies.Add(AssemblyConfigReader.ReadAssembly(asmNode));

                var cardNode = readerNode.SelectSingleNode("Card") as XmlElement;
                if (cardNode != null)
                {
                    string applet = cardNode.GetAttribute("Applet");
                    var card = new SimCard
                    {
                        Applet = applet.Length == 0 ? CardApplet.None : (CardApplet)Enum.Parse(typeof(CardApplet), applet, false),
                        AppletVersion = ParseInt(cardNode, "AppletVersion", CurrentAppletVersion),
                        Credits = ParseInt(cardNode, "Credits", 0)
                    };
                    if (card.Credits < 0)
                        throw new InvalidDataException(path + ": card Credits may not be negative.");
                    reader.Card = card;
                }
                readers.Add(reader);
            }
            return readers;
        }

        private static string Required(XmlElement node, string attribute)
        {
            string value = node.GetAttribute(attribute).Trim();
            if (value.Length == 0)
                throw new InvalidDataException("<" + node.Name + "> needs a " + attribute + " attribute.");
            return value;
        }

        private static string RequiredHex(XmlElement node, string attribute)
        {
            string value = Required(node, attribute);
            if (!Hex.IsHex(value))
                throw new InvalidDataException("<" + node.Name + "> " + attribute + " must be hex digits: " + value);
            return value;
        }

        private static int ParseInt(XmlElement node, string attribute, int? defaultValue)
        {
            string text = node.GetAttribute(attribute).Trim();
            if (text.Length == 0 && defaultValue.HasValue)
                return defaultValue.Value;
            int value;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                throw new InvalidDataException("<" + node.Name + "> " + attribute + " must be a whole number: \"" + text + "\"");
            return value;
        }
    }

    internal enum CardApplet { None, ConfigCard, KeyRoller }

    internal class SimReader
    {
        public string Name;
        public SimSam Sam;
        public SimCard Card; // null: no card on the reader
    }

    internal class SimKey
    {
        public string Oid, Description, EncryptedValue;
        public int Length;
    }

    internal class SimSam
    {
        public string EngineId, SecureChannelKey;
        public readonly List<SimKey> Keys = new List<SimKey>();
        public readonly List<AssemblyInfo> Assemblies = new List<AssemblyInfo>();
        public readonly Dictionary<CounterType, int> Counters = new Dictionary<CounterType, int>();

        public SimKey FindKey(string oid)
        {
            return string.IsNullOrEmpty(oid) ? null : Keys.Find(k => string.Equals(k.Oid, oid, StringComparison.OrdinalIgnoreCase));
        }

        public void PutKey(string oid, int length, string description, string encryptedValue)
        {
            SimKey key = FindKey(oid);
            if (key == null)
                Keys.Add(key = new SimKey { Oid = oid });
            key.Length = length;
            key.Description = description ?? string.Empty;
            key.EncryptedValue = encryptedValue;
        }
    }

    internal class SimCard
    {
        public CardApplet Applet;
        public int AppletVersion, Credits;
        public readonly List<KeyValuePair<string, string>> Items = new List<KeyValuePair<string, string>>();
    }

    internal static class Hex
    {
        public static bool IsHex(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            foreach (char c in text)
                if (!Uri.IsHexDigit(c))
                    return false;
            return true;
        }

        public static string Of(ulong value, int bytes)
        {
            if (bytes < 8)
                value &= (1UL << (bytes * 8)) - 1;
            return value.ToString("X" + (bytes * 2), CultureInfo.InvariantCulture);
        }

        public static string Of(byte[] bytes) { return BitConverter.ToString(bytes).Replace("-", string.Empty); }
    }
}
