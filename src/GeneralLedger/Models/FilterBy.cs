namespace Dallanix.Logic.GeneralLedger.Models
{
    public enum FilterBy
    {
        All,
        AsAtDate,
        BetweenDate,
        Day,
        DayFull,
        FiscalPeriod,
        FiscalYear,
        Month,
        MonthToDate,
        PeriodYear,
        Quarter,
        QuarterToDate,
        Range,
        RangeDate,
        RangeHour,
        Week,
        Year,
        YearToDate
    }
}
