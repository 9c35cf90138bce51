namespace Dallanix.Data.Interfaces
{
    /// <summary>
    /// The service type under which the container registers BookOfAccountMongoHandler.
    /// </summary>
    public interface IBookOfAccountMongoHandler
    {
    }
}
