namespace Dallanix.Data.Handlers
{
    public class UserLogMongoHandler
    {
    }
}
