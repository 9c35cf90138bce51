namespace Dallanix.Data
{
    public enum FiscalYearStatus
    {
        Active,
        Current,
        Inactive
    }
}
