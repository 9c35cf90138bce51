/*
 * Lists bank account types, numbered from zero with None first.
 */
namespace Dallanix.Data.Model
{
    public enum BankAccountType
    {
        None,
        Current,
        FixedDeposit,
        Saving,
        Savings
    }
}
