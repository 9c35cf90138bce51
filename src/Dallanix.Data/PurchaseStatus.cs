namespace Dallanix.Data
{
    /// <summary>
    /// Shares the document status numbering (Draft 0, Awaiting 1, WaitingForPayment 3, Paid 40, Void 80,
    /// Cancelled 90, Deleted 100), but for approved, which is waiting for payment, and partial, 2; other
    /// spellings of a state share its value.
    /// </summary>
    public enum PurchaseStatus
    {
        Draft = 0,
        Waiting = 1,
        // Awaiting payment with its supplier invoice matched (SupplierInvoiceLogic, PurchaseLogic): still payable
        // (the payment takes statuses up to WaitingForPayment) and listed among the outstanding payments.
        PartialPaid = 2,
        PartiallyPaid = PartialPaid,
        WaitingForPayment = 3,
        // An approved purchase waits for payment: its payable is posted as Submit (the rerun takes the two
        // alike) and it is listed among the outstanding payments.
        Approved = WaitingForPayment,
        Completed = WaitingForPayment,
        Rejected = 6,
        Submit = WaitingForPayment,
        Paid = 40,
        PAID = Paid,
        PAID_PARTIAL_TRANSACTION_FEE_APPLIED,
        PAID_TRANSACTION_FEE_APPLIED,
        Void = 80,
        // The void PurchaseLogic asks for (it takes the stock back out, and a move back to Completed puts it back
        // and posts the purchase again): its void rule voids the purchase's entries, and it is left out of total
        // sums. Declared after Void, so that 80 prints Void.
        PartiallyDelivered = Void,
        Cancelled = 90
    }
}
