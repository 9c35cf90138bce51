namespace Dallanix.Data
{
    public enum ChartOfAccountCategory
    {
        Asset,
        CostOfSales,
        EXPENSES,
        Equity,
        Expense,
        Expenses,
        Liabilities,
        Liability,
        OtherExpenses,
        REVENUES,
        Revenue
    }
}
