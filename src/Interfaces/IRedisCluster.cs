using StackExchange.Redis;

namespace Dallanix.Logic.Interfaces
{
    /// <summary>
    /// The shared Redis connection; Connect gives the database the cache services work on.
    /// </summary>
    public interface IRedisCluster
    {
        IDatabase Connect();
    }
}
