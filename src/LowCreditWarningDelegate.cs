/*
 * Callback signature that delivers a low credit warning message.
 */
namespace ELBETO.UniversalProgrammer.Core
{
    public delegate void LowCreditWarningDelegate(string message);
}
