namespace Dallanix.Data
{
    public class BankAccountModel
    {
    }
}
