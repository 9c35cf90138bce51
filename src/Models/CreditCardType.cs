namespace Dallanix.Logic.Models
{
    public class CreditCardType
    {
    }
}
