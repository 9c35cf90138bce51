/*
 * Expense kinds: purchase of items or of non-items.
 */
namespace Dallanix.Data
{
    public enum ExpenseType
    {
        PurchaseItem,
        PurchaseNonItem
    }
}
