/*
 * Extends the payable document with a nullable CreditCardId, null when no card is linked.
 */
namespace Dallanix.Data
{
    public interface IPayableCreditCardPaidDocument : IPayableDocument
    {
        long? CreditCardId { get; set; }
    }
}
