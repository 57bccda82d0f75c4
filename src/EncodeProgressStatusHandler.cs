/*
 * Callback signature for reporting encode progress as a message and a percentage.
 */
namespace ELBETO.UniversalProgrammer.Core
{
    public delegate void EncodeProgressStatusHandler(string message, uint percentComplete);
}
