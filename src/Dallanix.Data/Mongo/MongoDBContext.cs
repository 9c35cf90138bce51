namespace Dallanix.Data.Mongo
{
    public class MongoDBContext
    {
    }
}
