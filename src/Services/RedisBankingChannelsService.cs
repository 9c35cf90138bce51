/*
 * Stores a company's banking-channel lists in Redis as JSON strings and reads them back. Keys are
 * Cache:{companyId}: plus a suffix for each list, so companyId 42 with AllChannels gives
 * Cache:42:bankingChannel. A write happens only when the key is empty and sets no expiry, so a
 * cached list lasts until Remove deletes every key for that company. RedisConverter maps a JSON
 * object to one of five result types according to its BankingChannelType value.
 */
using Dallanix.APIClient;
using Dallanix.Data.Models;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;
using System;
using static Core.CustomJavaScriptSerializer;

namespace Dallanix.Logic.Services
{
    public class RedisBankingChannelsService : IRedisBankingChannelsService
    {
        /// <summary>
        /// One database handle from RedisService.Connect is kept for the service's lifetime and
        /// used for every read, write and delete.
        /// </summary>
        private IDatabase _cacheRepo;

        public RedisBankingChannelsService()
        {
            _cacheRepo = RedisService.Connect();
        }

        public void SetHashData(long companyId, object bankingChannels, RedisBankingChannelsKeys channel)
        {
            var key = GetKey(companyId, channel);



            try
            {
                // An existing value is never overwritten, so Remove must run before a fresh list
                // can replace it.
                if (!_cacheRepo.StringGet(key).HasValue)
                {
                    var value = Serialize(bankingChannels);
                    _cacheRepo.StringSet(key, value);
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so a caller still returns the list it has
                // just built even when caching fails.
                Logger.Write(e);
            }

        }
        public string GetValue(long companyId, RedisBankingChannelsKeys channel)
        {
            var key = GetKey(companyId, channel);
            // Unlike SetHashData, this read catches nothing, so a Redis error reaches the caller.
            var objString = _cacheRepo.StringGet(key);

            if (objString.HasValue)
            {
                return objString;
            }
            return null;
            
        }
        public void Remove(long companyId)
        {
            // Every enum value is cleared, so both lists are removed together, whichever one
            // changed.
            foreach (RedisBankingChannelsKeys channel in Enum.GetValues(typeof(RedisBankingChannelsKeys)))
            {

                var key = GetKey(companyId, channel);
                _cacheRepo.KeyDelete(key);
            }
        }

        private string GetKey(long companyId, RedisBankingChannelsKeys channel)
        {
            string key = $"Cache:{companyId}:";
            switch (channel)
            {
                case RedisBankingChannelsKeys.AllChannels:
                    key += "bankingChannel";
                    break;
                case RedisBankingChannelsKeys.EachChannel:
                    key += "bankingEachChannel";
                    break;
                // Any other enum value gets the bare company prefix as its key.
                default:
                    break;
            }
            return key;
        }
    }

    public class RedisConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Only BankingChannelDTO is claimed, and reading it yields one of the result types
            // chosen below instead.
            return (objectType == typeof(BankingChannelDTO));

        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);
            if (jsonObject["BankingChannelType"].Value<int>() == (int)BankingChannelType.BankAccount)
            {
                return jsonObject.ToObject<BankAccountResult>(serializer);
            }
            else if (jsonObject["BankingChannelType"].Value<int>() == (int)BankingChannelType.PettyCash)
            {
                return jsonObject.ToObject<PettyCashResult>(serializer);
            }
            else if (jsonObject["BankingChannelType"].Value<int>() == (int)BankingChannelType.Cheque)
            {
                return jsonObject.ToObject<ChequeResult>(serializer);
            }
            else if (jsonObject["BankingChannelType"].Value<int>() == (int)BankingChannelType.CreditCard)
            {
                return jsonObject.ToObject<CreditCardResult>(serializer);
            }
            else if (jsonObject["BankingChannelType"].Value<int>() == (int)BankingChannelType.OtherChannels)
            {
                return jsonObject.ToObject<OtherChannelsResult>(serializer);
            }
            // A BankingChannelType that matches none of the five kinds gives null.
            return null;
        }

        /// <summary>
        /// With CanWrite false, the serializer writes values itself and never calls WriteJson.
        /// </summary>
        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
