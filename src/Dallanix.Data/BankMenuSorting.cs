namespace Dallanix.Data
{
    public class BankMenuSorting
    {
    }
}
