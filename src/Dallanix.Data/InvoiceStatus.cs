namespace Dallanix.Data
{
    /// <summary>
    /// Shares the document status numbering (Draft 0, Awaiting 1, Approved 2, WaitingForPayment 3,
    /// Partial 30, Paid 40, Void 80, Cancelled 90, Deleted 100); other spellings of a state share
    /// its value.
    /// </summary>
    public enum InvoiceStatus
    {
        Draft = 0,
        Awaiting = 1,
        Waiting = Awaiting,
        Approved = 2,
        WaitingForPayment = 3,
        WaitingPayment = WaitingForPayment,
        // InvoiceLogic's unpaid state (an invoice made from a quotation, or a paid one set back), which
        // the payment service takes payment on.
        WaitingReceipt = WaitingForPayment,
        Pending,
        // UpgradeDocumentService reads these numbers (CLOSED 7, CreditNoteReceived 9); no status is 5.
        BillingNoteCreated = 6,
        CLOSED,
        Completed,
        CreditNoteReceived,
        Delivered,
        Disapproved,
        InProgress,
        IsFullPaid,
        IsPartialCredit,
        IsPartialPaid,
        NotApproval,
        OPEN,
        Outstanding,
        Overdue,
        Partial = 30,
        PARTIAL = Partial,
        Partaial = Partial,
        PartialPaid,
        PartialReceipt,
        Paid = 40,
        // The card, other-channel and withholding rules' name for the Paid an invoice payment sets.
        Published = Paid,
        PAID = Paid,
        Receipt,
        RejectByApprover,
        Selected,
        Unknown,
        WaitWithheldTax,
        Void = 80,
        Voided = Void,
        VOIDED = Void,
        // InvoiceLogic.ChangeStatus voids an invoice as PaymentCanceled; its rules void it as Void.
        PaymentCanceled = Void,
        Cancelled = 90,
        Canceled = Cancelled,
        Deleted = 100,
        // Declared last so that 7 still prints CLOSED beside WaitingReceipt.
        Close = CLOSED
    }
}
