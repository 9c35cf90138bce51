namespace Dallanix.Data
{
    /// <summary>
    /// Shares the document status numbering (Draft 0, Awaiting 1, Approved 2, WaitingForPayment 3,
    /// Partial 30, Paid 40, Void 80, Cancelled 90, Deleted 100); other spellings of a state share
    /// its value.
    /// </summary>
    public enum ExpenseStatus
    {
        Draft = 0,
        DRAFT = Draft,
        WaitingApproval = 1,
        Approved = 2,
        ARROVED = Approved,
        WaitingForPayment = 3,
        APPROVE_PAYMENT,
        Closed,
        PendingWithHeld,
        PendingWithHeldWithSuplierInvoice,
        Rejected,
        SpecialWaitingForPayment,
        UnClear,
        Partial = 30,
        PartialPaid = Partial,
        PartiallyPaid = Partial,
        Paid = 40,
        PAID = Paid,
        PAID_WITH_TRANSACTION_FEE_APPLIED,
        Void = 80,
        VOID = Void,
        VoidAll,
        VoidWithHeld,
        Cancel = 90
    }
}
