using System.Collections.Concurrent;
using Core.Interface;
using MongoDB.Driver;

namespace Dallanix.Data.Mongo
{
    /// <summary>
    /// Built from the settings (as the container does), the document context and the
    /// general-ledger context reach their own databases: Mongodb* and GLMongodb* settings.
    /// Built from a connection string and a database name, both reach that database.
    /// </summary>
    public class MongoDBContext : IMongoDBContext, IGLMongoDBContext
    {
        private static readonly ConcurrentDictionary<string, MongoClient> Clients = new ConcurrentDictionary<string, MongoClient>();

        private readonly IMongoDatabase _glDatabase;

        public MongoDBContext()
        {
            Database = Open(Core.Util.ConfigurationManager.GetAppSetting("MongodbConnectionString"), Core.Util.ConfigurationManager.GetAppSetting("MongodbName"));
            _glDatabase = Open(Core.Util.ConfigurationManager.GetAppSetting("GLMongodbConnectionString"), Core.Util.ConfigurationManager.GetAppSetting("GLMongodbName"));
        }

        public MongoDBContext(string connectionString, string databaseName)
        {
            Database = Open(connectionString, databaseName);
            _glDatabase = Database;
        }

        public IMongoDatabase Database { get; private set; }

        IMongoDatabase IGLMongoDBContext.Database
        {
            get { return _glDatabase; }
        }

        private static IMongoDatabase Open(string connectionString, string databaseName)
        {
            var client = Clients.GetOrAdd(connectionString, c => new MongoClient(c));
            return client.GetDatabase(databaseName);
        }
    }
}
