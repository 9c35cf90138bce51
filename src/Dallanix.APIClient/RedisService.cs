using System;
using Core.Util;
using StackExchange.Redis;

namespace Dallanix.APIClient
{
    /// <summary>One shared Redis connection (setting "RedisConnection"), opened on first use.</summary>
    public static class RedisService
    {
        private static readonly Lazy<ConnectionMultiplexer> Connection = new Lazy<ConnectionMultiplexer>(() =>
        {
            var options = ConfigurationOptions.Parse(ConfigurationManager.GetAppSetting("RedisConnection"));
            options.AbortOnConnectFail = false;
            return ConnectionMultiplexer.Connect(options);
        });

        public static IDatabase Connect()
        {
            return Connection.Value.GetDatabase();
        }
    }
}
