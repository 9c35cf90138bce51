namespace Dallanix.Data
{
    /// <summary>
    /// Side of a document type: the sales side (Increase, also named Revenue) or the purchase side.
    /// </summary>
    public enum FinancialActions
    {
        Increase,
        Purchase,
        Revenue = Increase
    }
}
