/*
 * Lists the card types that a data map can target.
 */
namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    public enum CardType
    {
        Mifare1k = 0,
        Mifare4k,
        DESFire06,
        DESFireEV1
    }
}
