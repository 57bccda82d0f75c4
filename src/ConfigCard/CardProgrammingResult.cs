/*
 * Lists the outcomes that a card programming run can report to its caller.
 */
namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    public enum CardProgrammingResult
    {
        Success,
        ProgrammingFailed,
        CardNotOnReader,
        CommunicationError,
        JcopAppletUploadError,
        MissingKeyOrCreditError,
        SecureChannelError,
        UnknownError
    }
}
