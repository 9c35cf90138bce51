/*
 * Caches per-company chart of account data in Redis as JSON strings, using one IDatabase obtained
 * from the cluster once in the constructor. Reads, writes and deletes all build their key through
 * GetKey, so they act on the same entry for a given company and key.
 */
using Core;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using StackExchange.Redis;

namespace Dallanix.Logic.Services.Redis
{
    public class RedisChartOfAccountProductService : IRedisChartOfAccountProductService
    {
        #region Private Property
        private IDatabase _cacheRepo;
        #endregion

        #region Construction
        public RedisChartOfAccountProductService(IRedisCluster redisService)
        {
            _cacheRepo = redisService.Connect();
        }
        #endregion

        public RedisValue GetValue(long companyId, ChartOfAccountKeys key)
        {
            var redisKey = GetKey(companyId, key);
            var result = _cacheRepo.StringGet(redisKey);

            if (!result.HasValue)
                return RedisValue.Null;

            return result;
        }

        public void Remove(long companyId, ChartOfAccountKeys key)
        {
            string redisKey = GetKey(companyId, key);
            _cacheRepo.KeyDelete(redisKey);
        }

        /// <summary>
        /// Writes only when the key is absent, so an existing entry is never overwritten and
        /// replacing it requires Remove first. Any exception from the read, the serialization or
        /// the write is logged and swallowed rather than rethrown.
        /// </summary>
        public void SetHashData(long companyId, object data, ChartOfAccountKeys key)
        {
            var redisKey = GetKey(companyId, key);

            try
            {
                var cacheData = _cacheRepo.StringGet(redisKey);
                if (!cacheData.HasValue)
                {
                    var jsonString = CustomJavaScriptSerializer.Serialize(data);
                    _cacheRepo.StringSet(redisKey, jsonString);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        public string GetKey(long companyId, ChartOfAccountKeys key)
        {
            // For company 42 and an enum member named Sales this yields
            // ChartOfAccountCache:42:Sales, since interpolation formats a defined enum value by
            // its name.
            return $"ChartOfAccountCache:{companyId}:{key}";
        }
    }
}
