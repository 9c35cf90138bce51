/*
 * Debit or credit side; the upper-case names are aliases of the same values.
 */
namespace Dallanix.Data
{
    public enum FinancialTransactionType
    {
        Credit,
        Debit,
        CREDIT = Credit,
        DEBIT = Debit
    }
}
