/*
 * Key diversification algorithm codes from 0 to 3; DataMap supplies their display names.
 */
namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{ 
    public enum MapAuthKeyDivAlgo
    {
        NONE    = 0x00,
        SDES    = 0x01,
        TDES    = 0x02,
        AES     = 0x03,
    }
}
