using MongoDB.Driver;

namespace Core.Interface
{
    /// <summary>
    /// The database of the general ledger (book of account, product inventory).
    /// </summary>
    public interface IGLMongoDBContext
    {
        IMongoDatabase Database { get; }
    }
}
