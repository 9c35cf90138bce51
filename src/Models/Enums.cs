namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Values are odd and non-contiguous, so don't renumber existing members.
    /// </summary>
    public enum FixedAssetStatus
    {
        Awating = 1,
        Active = 3,
        InActive = 5,
        Deprecated = 7
    }

    /// <summary>
    /// Explicit values start at 1, so default zero matches no member.
    /// </summary>
    public enum FixedAssetType
    {
        StandAlone = 1,
        FromExpense = 2,
    }
}
