namespace Dallanix.Data
{
    public enum CashInvoiceStatus
    {
        Draft,
        Savedraft,
        Create,
        Created,
        Awaiting,
        WaitingApproval,
        Approved,
        Active,
        Disapproved,
        Paid,
        Partial,
        PartiallyPaid,
        Post,
        PostTax,
        Received,
        Rejected,
        Valid,
        Void,
        Deleted
    }
}
