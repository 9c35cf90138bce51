using Dallanix.Data.Mongo;

namespace Dallanix.Data.Handlers.Mongo
{
    /// <summary>
    /// The handler of a collection whose documents are keyed by their own ObjectId.
    /// </summary>
    public class SimpleMongoHandler<T, TContext> : MongoDataHandler<T, TContext>
        where T : class, ISimpleMongoDocument
        where TContext : class
    {
        public SimpleMongoHandler(TContext context, string collectionName)
            : base(context, collectionName)
        {
        }
    }
}
