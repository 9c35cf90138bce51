namespace Dallanix.Data
{
    /// <summary>
    /// Shares the document status numbering (Draft 0, Awaiting 1, WaitingForPayment 3, Paid 40, Void 80,
    /// Cancelled 90, Deleted 100), but for approved, which is waiting for payment, and partial, 2; other
    /// spellings of a state share its value.
    /// </summary>
    public enum ExpenseStatus
    {
        Draft = 0,
        WaitingApproval = 1,
        // Awaiting payment with its supplier invoice matched (SupplierInvoiceLogic): still payable (the payment
        // takes statuses up to WaitingForPayment) and listed among the outstanding payments.
        Partial = 2,
        PartialPaid = Partial,
        PartiallyPaid = Partial,
        WaitingForPayment = 3,
        // An approved expense waits for payment: its payable is posted (ExpenseCreditRules) and it is listed
        // among the outstanding payments, as one set back to pending with a supplier invoice or without one
        // (its reset rules name it DRAFT), and one converted from a purchase order.
        Approved = WaitingForPayment,
        ARROVED = Approved,
        PendingWithHeldWithSuplierInvoice = Approved,
        PendingWithHeld = WaitingForPayment,
        DRAFT = WaitingForPayment,
        APPROVE_PAYMENT,
        Closed,
        Rejected,
        SpecialWaitingForPayment,
        UnClear,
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
