/*
 * Declares no members; TransactionDataHandler implements it with an empty body.
 */
namespace Dallanix.Data.Interfaces
{
    public interface ITransactionDataHandler
    {
    }
}
