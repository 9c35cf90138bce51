/*
 * Extends the payable document with a nullable OtherChannelId; Invoice implements this interface.
 */
namespace Dallanix.Data
{
    public interface IPayableOtherChannelDocument : IPayableDocument
    {
        long? OtherChannelId { get; set; }
    }
}
