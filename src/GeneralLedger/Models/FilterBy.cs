namespace Dallanix.Logic.GeneralLedger.Models
{
    public enum FilterBy
    {
        All,
        AsAtDate,
        BetweenDate,
        Day,
        DayFull,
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
        PeriodYear = Year,

        // The report logics' name for the fiscal year, whose captions the report models write under All.
        FiscalPeriod = All
    }
}
