namespace Dallanix.Data
{
    /// <summary>
    /// Shares the document status numbering (Draft 0, Awaiting 1, Approved 2, WaitingForPayment 3,
    /// Partial 30, Paid 40, Void 80, Cancelled 90, Deleted 100); other spellings of a state share
    /// its value.
    /// </summary>
    public enum CashInvoiceStatus
    {
        Draft = 0,
        Savedraft = Draft,
        Awaiting = 1,
        WaitingApproval = Awaiting,
        Approved = 2,
        Create = 3,
        Created = Create,
        Disapproved,
        Post,
        PostTax,
        Rejected,
        Partial = 30,
        PartiallyPaid = Partial,
        Paid = 40,
        Void = 80,
        Deleted = 100,
        // A cash sale made from a quotation, or brought back from a void, is live and unpaid like a
        // created one; one whose payment is received is paid (PayableCashInvoiceService, the posting rules).
        Active = Create,
        Received = Paid,
        // CashInvoiceLogic.ChangeStatus voids a cash invoice as Valid; its rules void it as Void.
        Valid = Void
    }
}
