/*
 * Named date ranges with implicit values from 0 (All) to 15 (YearToDate), so inserting a member
 * renumbers every member after it.
 */
namespace Dallanix.Data
{
    public enum DataRange
    {
        All,
        AllTheTime,
        AllYear,
        AllYearSpecific,
        CurrentFiscalPeriod,
        CustomDate,
        Day,
        MonthNow,
        MonthToDate,
        NoLimit,
        SpecificFiscalYear,
        SpecificMonth,
        ThisMonth,
        Year,
        YearNow,
        YearToDate
    }
}
