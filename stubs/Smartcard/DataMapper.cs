// Stand-in for the maker's smart-card SDK: reader data maps (which card data a reader outputs) and DESFire identifiers.
using System.Text;
using ElbetoGlobal.Smartcard;
using ElbetoGlobal.Smartcard.CardEdge.DESfire;

namespace ElbetoGlobal.Smartcard.CardEdge.DESfire
{
    public enum DESfireKeyId : byte
    {
        Key00, Key01, Key02, Key03, Key04, Key05, Key06, Key07, Key08, Key09, Key10, Key11, Key12, Key13
    }

    public enum DESfireFileId : byte
    {
        File00, File01, File02, File03, File04, File05, File06, File07, File08, File09, File0A, File0B, File0C, File0D, File0E, File0F,
        File10, File11, File12, File13, File14, File15, File16, File17, File18, File19, File1A, File1B, File1C, File1D, File1E, File1F
    }
}

namespace ElbetoGlobal.Smartcard.Reader.Artemis.Applications.DataMapper
{
    // Values and names agree with the application's enums (MifareKeyType, MapAuthKeyAlgo, MapAuthKeyDivAlgo, MapDataRep,
    // MapDataType, MapOutputFormat, TransmissionBitType), which are converted to these by value or by name.
    public enum DataMapIndex : byte { DataMap1 = 1, DataMap2 = 2 }
    public enum DataMapDataStruct : byte { Default = 0 }
    public enum DataMapMifareKeyType : byte { KeyA = 0, KeyB = 1 }
    public enum DataMapAuthKeyAlgo : byte { NONE = 0, DES = 2, AES = 9 }
    public enum DataMapAuthKeyDivAlgo : byte { NONE = 0, SDES = 1, TDES = 2, AES = 3 }
    public enum DataMapDataRep : byte { None = 0, ByteReversed = 1 }
    public enum DataMapDataType : byte { Raw = 0, BinHex = 1, BcdNibble = 2, BcdByte = 3, AsciiDec = 4, AbaTrackIIStr = 6 }
    public enum DataMapOutputFormat : byte { AsciiDec = 0x20, Wiegand = 0x99, AbaTrackII = 0x11 }

    /// <summary>Start/end transmission bit: the bit type (bits 8-10) plus the bit number.</summary>
    public enum DataMapStxEtxCode : ushort { None = 0, FixedLogic0 = 0x100, FixedLogic1 = 0x200, Even = 0x300, Odd = 0x400 }

    /// <summary>One field of card data that the reader outputs.</summary>
    public class DataMapField
    {
        public ushort StartBit { get; set; }
        public ushort Length { get; set; }
        public byte OutputLength { get; set; }
        public DataMapDataRep DataMapDataRep { get; set; }
        public DataMapDataType DataMapDataType { get; set; }
    }

    /// <summary>
    /// A data map, written onto a configuration card under MapOID. ToString gives the value: hex TLV records
    /// (tag byte, length byte, big-endian value) of the map's settings, then one record per data field that has a length.
    /// </summary>
    public abstract class BaseDataMap
    {
        private const string MapOidPrefix = "0301070B";
        private const string KeyRefOidPrefix = "0301070C";

        private readonly DataMapIndex _index;
        private readonly DataMapDataStruct _dataStruct;
        private readonly DataMapField[] _fields = { new DataMapField(), new DataMapField(), new DataMapField(), new DataMapField(), new DataMapField() };

        protected BaseDataMap(DataMapIndex index, DataMapDataStruct dataStruct)
        {
            _index = index;
            _dataStruct = dataStruct;
        }

        public string MapOID { get { return MapOidPrefix + Hex.Of((byte)_index, 1); } }
        public string KeyRefOID { get { return KeyRefOidPrefix + Hex.Of((byte)_index, 1); } }
        public string KeyOID { get; set; }

        public uint StartingPositionOfInputData { get; set; }
        public DataMapAuthKeyAlgo DataMapAuthKeyAlgo { get; set; }
        public DataMapAuthKeyDivAlgo DataMapAuthKeyDivAlgo { get; set; }
        public DataMapStxEtxCode DataMapStxCode { get; set; }
        public DataMapStxEtxCode DataMapEtxCode { get; set; }
        public DataMapOutputFormat DataMapOutputFormat { get; set; }

        public DataMapField DataField1 { get { return _fields[0]; } }
        public DataMapField DataField2 { get { return _fields[1]; } }
        public DataMapField DataField3 { get { return _fields[2]; } }
        public DataMapField DataField4 { get { return _fields[3]; } }
        public DataMapField DataField5 { get { return _fields[4]; } }

        /// <summary>Card-technology code written as the first record.</summary>
        protected abstract byte MapKind { get; }

        /// <summary>Appends the card-technology records (tags 0x10 and up).</summary>
        protected abstract void WriteCardRecords(StringBuilder value);

        public override string ToString()
        {
            var value = new StringBuilder();
            Record(value, 0x01, MapKind, 1);
            Record(value, 0x02, (byte)_dataStruct, 1);
            WriteCardRecords(value);
            Record(value, 0x03, StartingPositionOfInputData, 4);
            Record(value, 0x04, (byte)DataMapAuthKeyAlgo, 1);
            Record(value, 0x05, (byte)DataMapAuthKeyDivAlgo, 1);
            Record(value, 0x06, (ushort)DataMapStxCode, 2);
            Record(value, 0x07, (ushort)DataMapEtxCode, 2);
            Record(value, 0x08, (byte)DataMapOutputFormat, 1);
            for (int i = 0; i < _fields.Length; i++)
            {
                DataMapField f = _fields[i];
                if (f.Length == 0)
                    continue;
                value.Append(Hex.Of((byte)(0x21 + i), 1)).Append("07")
                    .Append(Hex.Of(f.StartBit, 2)).Append(Hex.Of(f.Length, 2)).Append(Hex.Of(f.OutputLength, 1))
                    .Append(Hex.Of((byte)f.DataMapDataRep, 1)).Append(Hex.Of((byte)f.DataMapDataType, 1));
            }
            return value.ToString();
        }

        protected static void Record(StringBuilder value, byte tag, ulong content, int bytes)
        {
            value.Append(Hex.Of(tag, 1)).Append(Hex.Of((ulong)bytes, 1)).Append(Hex.Of(content, bytes));
        }
    }

    public class MifareDataMap : BaseDataMap
    {
        public MifareDataMap(DataMapIndex index, DataMapDataStruct dataStruct) : base(index, dataStruct) { }

        public ushort AID { get; set; }
        public byte StartingSector { get; set; }
        public byte NumberOfSectorsToRead { get; set; }
        public DataMapMifareKeyType AppKeyNumber { get; set; }

        protected override byte MapKind { get { return 0x01; } }

        protected override void WriteCardRecords(StringBuilder value)
        {
            Record(value, 0x10, AID, 2);
            Record(value, 0x11, StartingSector, 1);
            Record(value, 0x12, NumberOfSectorsToRead, 1);
            Record(value, 0x13, (byte)AppKeyNumber, 1);
        }
    }

    public class DESFireDataMap : BaseDataMap
    {
        public DESFireDataMap(DataMapIndex index, DataMapDataStruct dataStruct) : base(index, dataStruct) { }

        public uint AID { get; set; }
        public bool ClearText { get; set; }
        public DESfireFileId FileToRead { get; set; }
        public int SizeToRead { get; set; }
        public DESfireKeyId KeyForAuthentication { get; set; }
        public bool FileFreeAccess { get; set; }

        protected override byte MapKind { get { return 0x02; } }

        protected override void WriteCardRecords(StringBuilder value)
        {
            Record(value, 0x10, AID, 4);
            Record(value, 0x11, ClearText ? 1u : 0u, 1);
            Record(value, 0x12, (byte)FileToRead, 1);
            Record(value, 0x13, (uint)SizeToRead, 4);
            Record(value, 0x14, (byte)KeyForAuthentication, 1);
            Record(value, 0x15, FileFreeAccess ? 1u : 0u, 1);
        }
    }
}
