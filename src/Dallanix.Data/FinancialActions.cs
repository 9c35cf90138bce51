namespace Dallanix.Data
{
    public enum FinancialActions
    {
        Increase,
        Purchase,
        Revenue
    }
}
