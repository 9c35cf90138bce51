namespace Dallanix.Data
{
    public enum BookOfAccountStatus
    {
        APPROVED,
        Activate,
        Active,
        Approved,
        AttachTime,
        DRAFT,
        Draft,
        New,
        Open,
        Pending,
        Posted,
        Void
    }
}
