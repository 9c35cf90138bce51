namespace Dallanix.Data.Models
{
    public class CreditCard
    {
    }
}
