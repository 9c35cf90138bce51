namespace Dallanix.Data
{
    public enum CashInvoiceStatus
    {
        Active,
        Approved,
        Awaiting,
        Create,
        Created,
        Deleted,
        Disapproved,
        Draft,
        Paid,
        Partial,
        PartiallyPaid,
        Post,
        PostTax,
        Received,
        Rejected,
        Savedraft,
        Valid,
        Void,
        WaitingApproval
    }
}
