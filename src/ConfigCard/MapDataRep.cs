/*
 * Byte representation of a data field: none or byte-reversed.
 */
namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    public enum MapDataRep
    {
        None,
        ByteReversed
    }
}
