namespace Core.Interface
{
    public interface IGLMongoDBContext
    {
    }
}
