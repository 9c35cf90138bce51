/*
 * Redis key kinds for expense categories, with explicit values 1 and 3.
 */
namespace Dallanix.Logic.Models
{
    public enum RedisExpenseCategoriesKeys
    {
        Business = 1,
        Accounting = 3
    }
}
