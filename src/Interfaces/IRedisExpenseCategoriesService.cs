/*
 * A per-company cache keyed by RedisExpenseCategoriesKeys. Storing, reading and key lookup take
 * both company and key, but Remove takes only the company id.
 */
using Dallanix.Logic.Models;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Dallanix.Logic.Interfaces
{
    public interface IRedisExpenseCategoriesService
    {
        void SetHashData(long companyId, object data, RedisExpenseCategoriesKeys key);   
        string GetValue(long companyId, RedisExpenseCategoriesKeys key);
        void Remove(long companyId);
        string GetKey(long companyId, RedisExpenseCategoriesKeys key);
    }
}
