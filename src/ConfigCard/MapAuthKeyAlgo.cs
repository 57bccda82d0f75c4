/*
 * Authentication key algorithm codes: NONE 0, DES 2 and AES 9.
 */
namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    public enum MapAuthKeyAlgo
    {
        NONE    = 0,
        DES     = 1 << 1,
        AES     = 9
    }
}
