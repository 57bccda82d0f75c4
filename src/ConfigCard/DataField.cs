/*
 * Describes one field of mapped card data by its start, length, output length, byte representation
 * and data type. The type can also be read or set as display text through DataMap's friendly-name
 * lookups.
 */
using System;

namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    [Serializable]
    public class DataField
    {
        public string Name { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }
        public int OutputLength { get; set; }

        public MapDataRep DataRep { get; set; }
        public MapDataType DataType { get; set; }

        public string DataTypeFriendlyName
        {
            get { return DataMap.GetDataTypeFriendlyName(DataType); }
            // Unrecognised text, including an empty string, sets the type to Raw.
            set { DataType = DataMap.FriendlyNameToDataType(value); }
        }

        public DataField() { }
        
        public DataField(int start, int length)
        {
            Start = start;
            Length = length;
        }

        public DataField(string name, int start, int length)
        {
            Start = start;
            Length = length;
            Name = name;
        }
    }
}
