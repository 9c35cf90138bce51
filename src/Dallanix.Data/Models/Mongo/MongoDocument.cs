namespace Dallanix.Data.Models.Mongo
{
    public partial class MongoDocument : Dallanix.Data.Mongo.IMongoDocument
    {
    }
}
