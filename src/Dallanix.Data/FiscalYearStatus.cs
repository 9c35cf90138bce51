namespace Dallanix.Data
{
    public enum FiscalYearStatus
    {
        Active,
        Inactive,

        // The name FiscalYearLogic gives the year PeriodSettingLogic keeps active.
        Current = Active
    }
}
