namespace Dallanix.Data
{
    public class ContactBankAccount
    {
    }
}
