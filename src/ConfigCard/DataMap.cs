/*
 * Holds the settings for reading credential data from a card and sending it on: card type,
 * application, sector or file location, authentication key and algorithms, the list of data
 * fields, output format and the start and end transmission bits. It is a serializable property bag
 * with no validation of its own. Its static methods convert enum values to display text and back,
 * and each text lookup returns an empty string for a value it does not list. DataField uses
 * GetDataTypeFriendlyName and FriendlyNameToDataType to expose its type as text.
 */
using System;
using System.Collections.Generic;
using ELBETO.UniversalProgrammer.Base;

namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    /// <summary>
    /// Container class for holding mapping data.
    /// </summary>
    [Serializable]
    public class DataMap
    {
        public CardType CardType { get; set; }
        public int AID { get; set; }
        public int Sector { get; set; }
        public int SectorsToRead { get; set; }
        public int FileNumber { get; set; }
        public int FileSize { get; set; }
        public Key AuthKey { get; set; }
        public MifareKeyType MifareKey { get; set; }
        public DESFireKeyId DESFireKey { get; set; }
        public bool DESFireFreeFileAccess { get; set; }
        public int DataOffset { get; set; }

        public MapAuthKeyAlgo AuthKeyAlgo { get; set; }
        public MapAuthKeyDivAlgo AuthKeyDivAlgo { get; set; }
        public bool ClearTextFileTransmission { get; set; }
        
        /// <summary>
        /// Created once with the map and exposed without a setter, so callers add and remove fields
        /// on this same list rather than replacing it.
        /// </summary>
        private List<DataField> _dataFields = new List<DataField>();
        public List<DataField> DataFields
        {
            get { return _dataFields; }
        }

        /// <summary>
        /// New maps start with Wiegand output until a caller sets another format.
        /// </summary>
        private MapOutputFormat _outputFormat = MapOutputFormat.Wiegand;
        public MapOutputFormat OutputFormat
        {
            get
            {
                return _outputFormat;
            }
            set
            {
                _outputFormat = value;
            }
        }

        public TransmissionBitType STXBitType { get; set; }
        public int STXBitNumber { get; set; }
        public TransmissionBitType ETXBitType { get; set; }
        public int ETXBitNumber { get; set; }

        public DataMap()
        {
        }

        /// <summary>
        /// Returns an empty string for any value outside the four listed card types.
        /// </summary>
        public static string GetCardTypeFriendlyName(CardType cardType)
        {
            switch (cardType)
            {
                case CardType.Mifare1k:
                    return "MIFARE 1k";
                case CardType.Mifare4k:
                    return "MIFARE 4k";
                case CardType.DESFire06:
                    return "MIFARE DESFire 0.6";
                case CardType.DESFireEV1:
                    return "MIFARE DESFire EV1";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Full labels for the start and end transmission bit settings; an unlisted value gives an
        /// empty string.
        /// </summary>
        public static string GetTransmissionBitTypeFriendlyName(TransmissionBitType TxBitType)
        {
            switch (TxBitType)
            {
                case TransmissionBitType.None:
                    return "None";
                case TransmissionBitType.FixedLogic0:
                    return "Fixed Bit - Logic 0";
                case TransmissionBitType.FixedLogic1:
                    return "Fixed Bit - Logic 1";
                case TransmissionBitType.Even:
                    return "Even Parity";
                case TransmissionBitType.Odd:
                    return "Odd Parity";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Shorter labels for the same cases as GetTransmissionBitTypeFriendlyName, e.g.
        /// FixedLogic1 gives "Logic 1" instead of "Fixed Bit - Logic 1".
        /// </summary>
        public static string GetTransmissionBitTypeShortFriendlyName(TransmissionBitType TxBitType)
        {
            switch (TxBitType)
            {
                case TransmissionBitType.None:
                    return "None";
                case TransmissionBitType.FixedLogic0:
                    return "Logic 0";
                case TransmissionBitType.FixedLogic1:
                    return "Logic 1";
                case TransmissionBitType.Even:
                    return "Even";
                case TransmissionBitType.Odd:
                    return "Odd";
                default:
                    return "";
            }
        }

        /// <summary>
        /// MapDataType skips the value 5, so a cast of 5 or any other unlisted value yields an
        /// empty string.
        /// </summary>
        public static string GetDataTypeFriendlyName(MapDataType dataType)
        {
            switch (dataType)
            {
                case MapDataType.Raw:
                    return "Raw Data";
                case MapDataType.BinHex:
                    return "Binary Hex / Integer";
                case MapDataType.BcdNibble:
                    return "BCD Nibble";
                case MapDataType.BcdByte:
                    return "BCD Byte";
                case MapDataType.AsciiDec:
                    return "ASCII Decimal";
                case MapDataType.AbaTrackIIStr:
                    return "ABA track II as String";
                default:
                    return "";
            }        
        }

        /// <summary>
        /// Inverse of GetDataTypeFriendlyName, with exact, case-sensitive matching. Any unmatched
        /// text maps to Raw, including the empty string returned for unlisted values, so such a
        /// round trip ends at Raw.
        /// </summary>
        public static MapDataType FriendlyNameToDataType(string FriendlyName)
        {
            switch (FriendlyName)
            {
                case "Raw Data":
                    return MapDataType.Raw;
                case "Binary Hex / Integer":
                    return MapDataType.BinHex;
                case "BCD Nibble":
                    return MapDataType.BcdNibble;
                case "BCD Byte":
                    return MapDataType.BcdByte;
                case "ASCII Decimal":
                    return MapDataType.AsciiDec;
                case "ABA track II as String":
                    return MapDataType.AbaTrackIIStr;
                default:
                    return MapDataType.Raw;
            }
        }

        /// <summary>
        /// Returns string.Empty for any value other than the four listed ones.
        /// </summary>
        public static string GetMapAuthKeyDivAlgoFriendlyName(MapAuthKeyDivAlgo DivAlgo)
        {
            switch (DivAlgo)
            {
                case MapAuthKeyDivAlgo.NONE:
                    return "NONE";
                case MapAuthKeyDivAlgo.TDES:
                    return "NXP AV1 2KTDES";
                case MapAuthKeyDivAlgo.AES:
                    return "NXP AV1 AES128";
                case MapAuthKeyDivAlgo.SDES:
                    return "NXP AV1 1KTDES";
                default:
                    return string.Empty;
            }
        }
    }
}
