/*
 * Receives status text updates from code that reports progress.
 */
namespace ELBETO.UniversalProgrammer.Core
{
    public interface IStatusMessenger
    {
        void UpdateStatusMessage(string message);
    }
}
