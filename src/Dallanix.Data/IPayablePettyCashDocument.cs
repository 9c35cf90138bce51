/*
 * Adds a nullable PettyCashId and a PettyCashName string to the payable document members.
 */
namespace Dallanix.Data
{
    public interface IPayablePettyCashDocument : IPayableDocument
    {
        long? PettyCashId { get; set; }
        string PettyCashName { get; set; }
    }
}
