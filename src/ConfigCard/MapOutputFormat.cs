/*
 * Output format codes and transmission bit settings; FixedLogic0 is 0x100, FixedLogic1 0x200, Even
 * 0x300 and Odd 0x400.
 */
namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    public enum MapOutputFormat
    {
        AsciiDec = 0x20,
        Wiegand = 0x99,
        AbaTrackII = 0x11
    }

    public enum TransmissionBitType
    {
        None        = 0,
        FixedLogic0 = 1 << 8,
        FixedLogic1 = 1 << 9,
        Even        = 3 << 8,
        Odd         = 1 << 10
    }
}
