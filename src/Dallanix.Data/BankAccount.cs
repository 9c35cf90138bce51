namespace Dallanix.Data
{
    public class BankAccount
    {
    }
}
