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
        Deprecated = 7,

        None = 0,
        Registered = 9,
        Sell = 11,
        DonatedOrDestroyed = 13,
        WriteOff = 15,

        // Other spellings the files use for the same statuses.
        Depreciate = Registered,
        อนุมัติแล้ว = Registered,
        Selled = Sell,
        Sold = Sell,
        จำหน่าย = Sell,
        Donated_Broken_Lost = DonatedOrDestroyed
    }

    /// <summary>
    /// Explicit values start at 1, so default zero matches no member.
    /// </summary>
    public enum FixedAssetType
    {
        StandAlone = 1,
        FromExpense = 2,
        EQUIPMENTS = StandAlone,
        Expense = FromExpense,
    }
}
