namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    /// <summary>
    /// This enumeration defines the possible Mifare key types that can be supported.
    /// </summary>
    public enum MifareKeyType
    {
        /// <summary>
        /// Key A is 0 and key B is 1.
        /// </summary>
        KeyA = 0,
        KeyB,
    }
}
