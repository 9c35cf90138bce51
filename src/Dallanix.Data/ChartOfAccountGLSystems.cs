namespace Dallanix.Data
{
    /// <summary>
    /// System chart of account codes used by the remaining-collection entries.
    /// </summary>
    public enum ChartOfAccountGLSystems
    {
        Cash = 100,
        TaxDeductAtSourcePaid = 106,
        DiscountOut = 107,
        InterestExpense = 108,
        HandlingFee = 114,
        ExchangeRateIncome = 115
    }
}
