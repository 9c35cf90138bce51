namespace Dallanix.Data
{
    /// <summary>
    /// A journal's status. Its lines copy it into BookOfAccountStatus by number, so the two enums share
    /// their numbers.
    /// </summary>
    public enum JournalEntryStatus
    {
        None = 0,
        Pending = 2,
        Approved = 3,
        APPROVED = Approved,
        ApprovePost = Approved,
        Active = Approved,
        // A system entry the rules saved and a rerun replaces (its lines are posted and approved).
        Save = Approved,
        Void = 4,
        VoidedEditing = 5,
        Released = 6,
        Delete = 7,
        DELETE = Delete,
        Deleted = Delete,
        NO_PERMISSION = 8
    }
}
