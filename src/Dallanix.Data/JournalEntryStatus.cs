namespace Dallanix.Data
{
    public enum JournalEntryStatus
    {
        APPROVED,
        Active,
        ApprovePost,
        Approved,
        DELETE,
        Delete,
        Deleted,
        NO_PERMISSION,
        None,
        Pending,
        Released,
        Save,
        Void,
        VoidedEditing
    }
}
