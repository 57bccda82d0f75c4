/*
 * Names key slots zero to thirteen, starting with Key00 equal to 0.
 */
namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    public enum DESFireKeyId
    {
        Key00 = 0,
        Key01,
        Key02,
        Key03,
        Key04,
        Key05,
        Key06,
        Key07,
        Key08,
        Key09,
        Key10,
        Key11,
        Key12,
        Key13,
    }
}
