/*
 * Gives access to the Mongo database that document bodies are read from.
 */
using MongoDB.Driver;

namespace Core.Interface
{
    public interface IMongoDBContext
    {
        IMongoDatabase Database { get; }
    }
}
