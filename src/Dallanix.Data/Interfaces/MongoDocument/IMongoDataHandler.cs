namespace Dallanix.Data.Interfaces.MongoDocument
{
    public interface IMongoDataHandler<T, TContext>
    {
    }
}
