/*
 * Callback for key database sync progress, with completed and total key counts.
 */
namespace ELBETO.UniversalProgrammer.Core
{
    public delegate void KeyDbSyncStatusUpdate(string Message, int keysComplete, int totalKeys);
}
