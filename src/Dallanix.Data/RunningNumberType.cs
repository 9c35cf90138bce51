/*
 * Members are numbered 0 (DEFAULT) to 10 (yyyyForever); the document entities store
 * RunningNumberType as a plain int.
 */
namespace Dallanix.Data
{
    public enum RunningNumberType
    {
        DEFAULT,
        Document,
        MonthlyAndGlobal,
        PERPETUAL,
        Runningnumber,
        SerialDraft,
        System,
        Year,
        YearMonth,
        YearlyAndGlobal,
        yyyyForever
    }
}
