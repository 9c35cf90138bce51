namespace Dallanix.Data.Mongo
{
    public interface IMongoDocument
    {
    }
}
