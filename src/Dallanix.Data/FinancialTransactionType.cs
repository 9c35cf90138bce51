namespace Dallanix.Data
{
    public enum FinancialTransactionType
    {
        CREDIT,
        Credit,
        DEBIT,
        Debit
    }
}
