namespace Dallanix.Data.Handlers
{
    public class BookOfAccountMongoHandler
    {
    }
}
