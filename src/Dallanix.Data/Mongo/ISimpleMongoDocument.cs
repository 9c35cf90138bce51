/*
 * Requires only an ObjectId Id, the least a stored Mongo body has.
 */
using MongoDB.Bson;

namespace Dallanix.Data.Mongo
{
    public interface ISimpleMongoDocument
    {
        ObjectId Id { get; set; }
    }
}
