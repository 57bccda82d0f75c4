using ELBETO.UniversalProgrammer.Base;

namespace ELBETO.UniversalProgrammer.Core.SAM
{
    /// <summary>
    /// One slot of a key set in KeySetForm's grid: the slot's type, its group and the key chosen
    /// for it. The grid binds KeyTypeValue, GroupName and CustomKey by name.
    /// </summary>
    public class KeyGridItem
    {
        public KeyGridItem(string keySetTypeName, string keyTypeValue, Key customKey, bool highlightKey, string description,
            int minimumOidLength, string groupName)
        {
            KeySetTypeName = keySetTypeName;
            KeyTypeValue = keyTypeValue;
            CustomKey = customKey;
            HighlightKey = highlightKey;
            Description = description;
            MinimumOidLength = minimumOidLength;
            GroupName = groupName;
        }

        public string KeySetTypeName { get; private set; }
        public string KeyTypeValue { get; private set; }
        public Key CustomKey { get; set; }
        public bool HighlightKey { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// The shortest OID (in hex characters, as KeySetForm compares it) a custom key in this slot
        /// may have; 0 for no minimum.
        /// </summary>
        public int MinimumOidLength { get; private set; }
        public string GroupName { get; private set; }
    }
}
