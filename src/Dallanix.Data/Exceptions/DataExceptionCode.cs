/*
 * Data error codes, stored by FlowDataException as its int Code.
 */
namespace Dallanix.Data.Exceptions
{
    public enum DataExceptionCode
    {
        PartialPaymentInvalidMethod
    }
}
