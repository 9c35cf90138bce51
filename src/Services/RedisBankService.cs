/*
 * Caches one serialized value in Redis under a single fixed key shared by every caller, with no
 * expiry. SetHashData writes only when the key is absent, so a new value needs Remove first.
 * GetValue returns null when nothing is stored.
 */
using Core;
using Dallanix.Logic.Interfaces;
using StackExchange.Redis;
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Dallanix.Logic.Services
{
    public class RedisBankService : IRedisBankService
    {
        private IDatabase _cacheRepo;
        private IRedisCluster _redisService;

        public RedisBankService(IRedisCluster redisService)
        {
            _cacheRepo = redisService.Connect();
        }

        public string GetValue()
        {
            var capValue = _cacheRepo.StringGet(GetKey());
            if (capValue.HasValue)
            {
                return capValue;
            }
            return null;
        }

        public void Remove()
        {
            var key = GetKey();
            _cacheRepo.KeyDelete(key);
        }

        public void SetHashData(object data)
        {
            var key = GetKey();
            try
            {
                var capValue = _cacheRepo.StringGet(key);
                // Existing data is never overwritten here. Errors in this method are logged and
                // swallowed, unlike in GetValue and Remove.
                if (!capValue.HasValue)
                {
                    var dataJson = CustomJavaScriptSerializer.Serialize(data);
                    _cacheRepo.StringSet(key, dataJson);
                }

            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }

        }


        #region Key manipulation logic
        //order is important don't play with it  
        private string GetKey()
        {
            // The key has no company or user part.
            return $"BankCache";
        }

        #endregion
    }
}
