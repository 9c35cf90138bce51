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
        WaitingApproval = 1,
        Approved = 2,
        ARROVED = Approved,
        // An expense set back to pending with a supplier invoice is approved; without one (its reset rules
        // name it DRAFT), and one converted from a purchase order, is waiting for payment.
        PendingWithHeldWithSuplierInvoice = Approved,
        WaitingForPayment = 3,
        PendingWithHeld = WaitingForPayment,
        DRAFT = WaitingForPayment,
        APPROVE_PAYMENT,
        Closed,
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
        // Voided when no supplier invoice points to it (the held counterpart of a void, as pending with held
        // is of waiting for payment): its void rules post it, and a voided expense is left out of total sums.
        VoidWithHeld = Void,
        Cancel = 90
    }
}
