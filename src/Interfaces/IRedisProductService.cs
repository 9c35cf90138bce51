/*
 * A per-company cache keyed by RedisProductKeys. Store, read, remove and key lookup all take both
 * the company id and the key.
 */
using Dallanix.Logic.Models;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Dallanix.Logic.Interfaces
{
    public interface IRedisProductService
    {
        void SetHashData(long companyId, object data, RedisProductKeys key);
        string GetValue(long companyId, RedisProductKeys key);
        void Remove(long companyId, RedisProductKeys key);
        string GetKey(long companyId, RedisProductKeys key);
    }
}
