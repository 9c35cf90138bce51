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
        Sell = 11,
        DonatedOrDestroyed = 13,
        // Written off: the asset compiler builds no account lookups for it, which a sale's posting needs.
        จำหน่าย = 15,

        // Other spellings the files use for the same statuses; a registered asset is an active one
        // (the reset of a sold asset and the edit of its expense give back the same status).
        Registered = Active,
        Depreciate = Registered,
        // The status from which the sale rules post (they read the sell date).
        อนุมัติแล้ว = Sell,
        Selled = Sell,
        Sold = Sell,
        // A donated, destroyed or lost asset is written off: its reset back to registered voids the
        // disposal's posting as the reset of a sale does.
        WriteOff = DonatedOrDestroyed,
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
