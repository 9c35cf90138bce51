/*
 * Reads and writes one named MongoDB collection of T on a context that supplies the database,
 * resolving the database and collection again on every call. The ObjectId-keyed methods filter on
 * _id directly, and SaveDocument returns the ids of the documents it inserts. The long-id methods
 * bridge to SQL: BodyId loads the row of T from InvoicingEntities to learn the ObjectId of its
 * stored body. Find or Update then works on that body as a MongoDocument in the same collection.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Interface;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.Mongo;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace Dallanix.Data.Handlers
{
    public class MongoDataHandler<T, TContext> : IMongoDataHandler<T, TContext>
        where T : class
        where TContext : class
    {
        protected readonly TContext _context;
        protected readonly string _collectionName;

        public MongoDataHandler(TContext context, string collectionName)
        {
            _context = context;
            _collectionName = collectionName;
        }

        public TContext Context()
        {
            return _context;
        }

        /// <summary>
        /// The database the context type stands for: a context used as IGLMongoDBContext opens the
        /// general-ledger database.
        /// </summary>
        protected IMongoDatabase Database()
        {
            // The choice depends on the type argument, not on the object: only a TContext declared
            // as IGLMongoDBContext takes this path, and any other context must be castable to
            // IMongoDBContext.
            if (typeof(TContext) == typeof(IGLMongoDBContext))
            {
                return ((IGLMongoDBContext)_context).Database;
            }
            return ((IMongoDBContext)_context).Database;
        }

        public IMongoCollection<T> GetCollection()
        {
            return Database().GetCollection<T>(_collectionName);
        }

        public T FindDocument(ObjectId id)
        {
            // Returns null when no document has this _id.
            return GetCollection().Find(Builders<T>.Filter.Eq("_id", id)).FirstOrDefault();
        }

        public List<T> FindDocument(FilterDefinition<T> filter)
        {
            return GetCollection().Find(filter).ToList();
        }

        public IList<T> FindDocuments(List<ObjectId> ids)
        {
            return GetCollection().Find(Builders<T>.Filter.In("_id", ids)).ToList();
        }

        public IEnumerable<ObjectId> SaveDocument(params T[] documents)
        {
            if (documents.Length == 0)
            {
                // Empty input returns an empty list without calling the server.
                return new List<ObjectId>();
            }
            GetCollection().InsertMany(documents);
            var idMap = BsonClassMap.LookupClassMap(typeof(T)).IdMemberMap;
            // The ids are read from the documents after InsertMany through the class map's id
            // member, which must be an ObjectId for the cast to succeed.
            return documents.Select(d => (ObjectId)idMap.Getter(d)).ToList();
        }

        public void ReplaceDocument(ObjectId id, T document)
        {
            GetCollection().ReplaceOne(Builders<T>.Filter.Eq("_id", id), document);
        }

        public void UpdateDocumentSerial(ObjectId id, string documentSerial)
        {
            // Only the DocumentSerial field changes, and the rest of the document is left as
            // stored.
            GetCollection().UpdateOne(Builders<T>.Filter.Eq("_id", id), Builders<T>.Update.Set("DocumentSerial", documentSerial));
        }

        public void DeleteMany(FilterDefinition<T> filter)
        {
            GetCollection().DeleteMany(filter);
        }

        public MongoDocument Find(long numericalId)
        {
            return Database().GetCollection<MongoDocument>(_collectionName).Find(Builders<MongoDocument>.Filter.Eq("_id", BodyId(numericalId))).FirstOrDefault();
        }

        public void Update(long numericalId, MongoDocument document)
        {
            Database().GetCollection<MongoDocument>(_collectionName).ReplaceOne(Builders<MongoDocument>.Filter.Eq("_id", BodyId(numericalId)), document);
        }

        /// <summary>
        /// The id of the body of the SQL document of type T with this id, which its row names (a body is saved
        /// before its row has an id, so it stores none); ObjectId.Empty when there is no such row.
        /// </summary>
        private ObjectId BodyId(long numericalId)
        {
            // A fresh context, disposed here, so the lookup neither depends on nor changes what
            // the handler's caller tracks.
            using (var context = new InvoicingEntities())
            {
                var row = context.Set<T>().Find(numericalId) as IDocument;
                // T must be an EF entity with a single long key; a row that is missing or is not
                // an IDocument gives ObjectId.Empty.
                return row == null ? ObjectId.Empty : new ObjectId(row.DocumentId);
            }
        }
    }
}
