/*
 * Bank error codes; FlowDataException keeps the value and, lacking a message, the name.
 */
namespace Dallanix.Data.Exceptions
{
    public enum BankExceptionCode
    {
        AccountAlreadyExist,
        ImportBankStatementNotComplete,
        IncorrectCountedFile,
        ReplaceFailed
    }
}
