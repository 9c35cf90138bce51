namespace Core.Interface
{
    public interface IMongoDBContext
    {
    }
}
