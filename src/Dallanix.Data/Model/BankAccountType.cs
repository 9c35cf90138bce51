namespace Dallanix.Data.Model
{
    public enum BankAccountType
    {
        Current,
        FixedDeposit,
        None,
        Saving,
        Savings
    }
}
