using System.Collections.Generic;
using Dallanix.Data.Models.Mongo;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Dallanix.Data.Interfaces.MongoDocument
{
    /// <summary>
    /// Reads and writes the documents of one Mongo collection.
    /// </summary>
    public interface IMongoDataHandler<T, TContext>
        where T : class
        where TContext : class
    {
        TContext Context();

        IMongoCollection<T> GetCollection();

        T FindDocument(ObjectId id);

        List<T> FindDocument(FilterDefinition<T> filter);

        IList<T> FindDocuments(List<ObjectId> ids);

        /// <summary>
        /// Inserts the documents and returns their ids, in order.
        /// </summary>
        IEnumerable<ObjectId> SaveDocument(params T[] documents);

        void ReplaceDocument(ObjectId id, T document);

        void UpdateDocumentSerial(ObjectId id, string documentSerial);

        void DeleteMany(FilterDefinition<T> filter);

        /// <summary>
        /// The body of the SQL document (of the handler's type) with this id.
        /// </summary>
        Models.Mongo.MongoDocument Find(long numericalId);

        void Update(long numericalId, Models.Mongo.MongoDocument document);
    }
}
