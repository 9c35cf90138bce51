/*
 * Caches per-company banking channel data in Redis as JSON strings, under keys built from the
 * company id and a channel kind. SetHashData writes only when the key is empty, and GetValue reads
 * the string back or returns null. Remove clears the key for each channel kind of a company, so a
 * refresh needs Remove before SetHashData. All methods share one database handle, opened when the
 * static field is initialized.
 */
using Dallanix.CurrentProfile;
using Dallanix.APIClient;
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using StackExchange.Redis;

namespace Dallanix.Logic.Services
{
    public static class RedisWizardService
    {
        /// <summary>
        /// Opened once by the static initializer and shared by every call.
        /// </summary>
        private static IDatabase _cacheRepo = RedisService.Connect();

        public static void SetHashData(long companyId, object bankingChannels, RedisBankingChannelsKeys channel)
        {
            var key = GetKey(companyId, channel);
            try
            {
                // An existing entry is kept, not overwritten.
                if (!_cacheRepo.StringGet(key).HasValue)
                {
                    string value = Core.CustomJavaScriptSerializer.Serialize(bankingChannels);
                    _cacheRepo.StringSet(key, value);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        public static string GetValue(long companyId, RedisBankingChannelsKeys channel)
        {
            var key = GetKey(companyId, channel);
            var hash = _cacheRepo.StringGet(key);
            if (hash.HasValue)
                return hash;
            return null;
        }

        public static void Remove(long companyId)
        {
            foreach(var channel in Enum.GetValues(typeof(RedisBankingChannelsKeys)))
            {
                var key = GetKey(companyId, (RedisBankingChannelsKeys)channel);
                _cacheRepo.KeyDelete(key);
            }
        }

        private static string GetKey(long companyId, RedisBankingChannelsKeys channel)
        {
            // For company 42 and EachChannel this yields "Company:42:bankingEachChannel".
            var key = "Company:" + companyId + ":";
            switch (channel)
            {
                case RedisBankingChannelsKeys.AllChannels:
                    key += "bankingChannel"; break;
                case RedisBankingChannelsKeys.EachChannel:
                    key += "bankingEachChannel"; break;
            }

            return key;
        }
    }
}
