/*
 * Four groupings with explicit non-consecutive int values; the default value 0 matches no member.
 */
namespace Dallanix.Logic.Models.BankMenu
{
    public enum BankingMenuGrouping:int
    {
        BankAccount=1,
        PaymentIn=3,
        PaymentOut=5,
        Others=9
    }
}
