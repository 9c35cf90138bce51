namespace Dallanix.Data
{
    /// <summary>
    /// Account category, numbered like the first digit of the account codes (1 assets ... 5
    /// expenses); 6 is taken by the fixed-asset category code of the expense category lists.
    /// </summary>
    public enum ChartOfAccountCategory
    {
        Asset = 1,
        Liability = 2,
        Liabilities = 2,
        Equity = 3,
        Revenue = 4,
        REVENUES = 4,
        Expense = 5,
        Expenses = 5,
        EXPENSES = 5,
        CostOfSales = 7,
        OtherExpenses = 8
    }
}
