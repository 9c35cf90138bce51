/*
 * Caches product units and product categories per company in Redis as serialized strings, reached
 * through IRedisService. SetHashData writes only when the key is empty and sets no expiry, so
 * after a change the caller must Remove that one key before storing new data. GetValue returns
 * null on a miss.
 */
using Core;
using Dallanix.APIClient;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using StackExchange.Redis;
using System;

namespace Dallanix.Logic.Services
{
    public class RedisProductService : IRedisProductService
    {
        private IDatabase _cacheRepo;
        private IRedisService _redisService;
        public RedisProductService(IRedisService redisService)
        {
            _cacheRepo = redisService.Connect();
        }

        public string GetValue(long companyId, RedisProductKeys key)
        {
            var capValue = _cacheRepo.StringGet(GetKey(companyId, key));
            if (capValue.HasValue)
            {
                return capValue;
            }
            return null;
        }

        public void Remove(long companyId, RedisProductKeys key)
        {
            var capKey = GetKey(companyId, key);
            _cacheRepo.KeyDelete(capKey);
        }

        public void SetHashData(long companyId, Object data, RedisProductKeys key)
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
                // Write errors are logged and not rethrown.
                Logger.Write(ex);
            }

        }


        #region Key manipulation logic
        //order is important don't play with it  
        public string GetKey(long companyId, RedisProductKeys key)
        {
            // Example: company 7 with ProductUnits gives "Cache:7:ProductUnits". The
            // ProductCatagories member is stored under the text "ProductCategories", so the key
            // text differs from the enum name. A value outside the switch yields only "Cache:7:".
            var capKey = $"Cache:{ companyId }:";
            switch (key)
            {
                case RedisProductKeys.ProductUnits:
                    capKey += $"ProductUnits";
                    break;
                case RedisProductKeys.ProductCatagories:
                    capKey += $"ProductCategories";
                    break;
            }

            return capKey;
        }

        #endregion
    }
}
