namespace Dallanix.Data
{
    /// <summary>
    /// System chart of account codes used by the remaining-collection entries.
    /// </summary>
    public enum ChartOfAccountGLSystems
    {
        DiscountOut,
        ExchangeRateIncome,
        InterestExpense,
        Cash = 100,
        TaxDeductAtSourcePaid = 106,
        HandlingFee = 114
    }
}
