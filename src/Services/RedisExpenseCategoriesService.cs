/*
 * Caches expense category data in Redis as one string per company and category kind, reached
 * through IRedisService. SetHashData stores serialized data only when the key is absent, so stale
 * data must first be cleared with Remove. Remove deletes the keys for every
 * RedisExpenseCategoriesKeys value of that company. No expiry is set.
 */
using Core;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using StackExchange.Redis;
using System;
using System.Linq;

namespace Dallanix.Logic.Services
{
    public class RedisExpenseCategoriesService : IRedisExpenseCategoriesService
    {
        private IDatabase _cacheRepo;
        public RedisExpenseCategoriesService(IRedisService redisService)
        {
            _cacheRepo = redisService.Connect();
        }

        public string GetValue(long companyId, RedisExpenseCategoriesKeys key)
        {
            var capValue = _cacheRepo.StringGet(GetKey(companyId, key));
            if (capValue.HasValue)
            {
                return capValue;
            }
            return null;
        }

        public void Remove(long companyId)
        {
            // Because the enum is enumerated, Remove covers any new member, as long as GetKey
            // gives that member its own key.
            var listOfEnumGetValues = Enum.GetValues(typeof(RedisExpenseCategoriesKeys)).Cast<RedisExpenseCategoriesKeys>().ToList();
            foreach (var item in listOfEnumGetValues)
            {
                var capKeyEnum = GetKey(companyId, item);
                _cacheRepo.KeyDelete(capKeyEnum);
            }
        }

        public void SetHashData(long companyId, Object data, RedisExpenseCategoriesKeys key)
        {
            var capKey = GetKey(companyId, key);
            try
            {
                var capValue = _cacheRepo.StringGet(capKey);
                if (!capValue.HasValue)
                {
                    var dataJson = CustomJavaScriptSerializer.Serialize(data);
                    _cacheRepo.StringSet(capKey, dataJson);
                }

            }
            catch (Exception ex)
            {
                // Write errors are logged and swallowed, so the caller carries on with no cached
                // value.
                Logger.Write(ex);
            }

        }


        #region Key manipulation logic
        //order is important don't play with it  
        public string GetKey(long companyId, RedisExpenseCategoriesKeys key)
        {
            // Example: company 42 with Business gives "ExpenseCategory:42:Business". A value not
            // in the switch leaves just "ExpenseCategory:42:", so all such values share one key.
            var capKey = $"ExpenseCategory:{ companyId }:";
            switch (key)
            {
                case RedisExpenseCategoriesKeys.Business:
                    capKey += $"Business";
                    break;
                case RedisExpenseCategoriesKeys.Accounting:
                    capKey += $"Accounting";
                    break;
            }

            return capKey;
        }

        #endregion
    }
}
