/*
 * Data type codes for a field; the value 5 is not defined.
 */
namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    public enum MapDataType
    {
        Raw = 0,
        BinHex = 1,
        BcdNibble = 2,
        BcdByte = 3,
        AsciiDec = 4,
        AbaTrackIIStr = 6,
    }
}
