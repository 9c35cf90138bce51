/*
 * A per-company cache keyed by ChartOfAccountKeys. Unlike the sibling caches, GetValue returns a
 * RedisValue rather than a string.
 */
using Dallanix.Logic.Models;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Dallanix.Logic.Interfaces
{
    public interface IRedisChartOfAccountProductService
    {
        void SetHashData(long companyId, object data, ChartOfAccountKeys key);
        RedisValue GetValue(long companyId, ChartOfAccountKeys key);
        void Remove(long companyId, ChartOfAccountKeys key);
        string GetKey(long companyId, ChartOfAccountKeys key);
    }
}
