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
        Month,
        MonthToDate,
        Quarter,
        QuarterToDate,
        Range,
        RangeDate,
        RangeHour,
        Week,
        Year,
        YearToDate,

        // Other names the files use for the calendar year (1 January to 31 December).
        FiscalYear = Year,
        PeriodYear = Year
    }
}
