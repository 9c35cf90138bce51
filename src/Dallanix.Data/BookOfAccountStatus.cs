namespace Dallanix.Data
{
    /// <summary>
    /// A book-of-account line's status, copied by number from its journal's JournalEntryStatus.
    /// </summary>
    public enum BookOfAccountStatus
    {
        Draft = 0,
        DRAFT = Draft,
        New = Draft,
        Open = Draft,
        Pending = 2,
        Approved = 3,
        APPROVED = Approved,
        Active = Approved,
        Activate = Approved,
        Posted = Approved,
        Void = 4,
        AttachTime = 9
    }
}
