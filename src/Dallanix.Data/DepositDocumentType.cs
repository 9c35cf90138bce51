/*
 * Deposit document kinds; _0 is 0 and the rest count up from 1 in order, so NONE, None and Nothing
 * are distinct values.
 */
namespace Dallanix.Data
{
    public enum DepositDocumentType
    {
        _0 = 0,
        Add,
        DEPOSIT,
        DepositDocument,
        DepositNoProduct,
        DiposiObligation,
        ForDeposit,
        ForDepositReceipt,
        Full,
        IncreasingDeposit,
        NONE,
        None,
        Normal,
        Nothing,
        Partial,
        PartialsByAmountTo,
        REVERSE_DEPOSIT,
        ReduceDeposit,
        ReferQT,
        RemainingPaymentDocument,
        Reverse,
        Yes
    }
}
