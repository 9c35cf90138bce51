namespace Dallanix.Data
{
    public interface IPayableCreditCardPaidDocument
    {
    }
}
