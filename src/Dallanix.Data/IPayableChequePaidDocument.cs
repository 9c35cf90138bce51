/*
 * Extends the payable document with a nullable ChequeId, null when no cheque is linked.
 */
namespace Dallanix.Data
{
    public interface IPayableChequePaidDocument : IPayableDocument
    {
        long? ChequeId { get; set; }
    }
}
