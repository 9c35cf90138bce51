/*
 * Builds one lazily created Redis connection from the RedisClusterConnection app setting and hands
 * out databases from it. The constructor opens no connection. The first read of Connection,
 * normally through Connect, runs the factory, and Lazy's default thread-safe mode lets only one
 * thread run it.
 */
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using StackExchange.Redis;
using System;
using Core.Util;
using Dallanix.APIClient;
using Core;

namespace Dallanix.Logic.Services
{
    public class RedisCluster : IRedisCluster
    {
        private Lazy<ConnectionMultiplexer> LazyConnection;
        private string _redisEndPoint = ConfigurationManager.GetAppSetting("RedisClusterConnection");
        public RedisCluster()
        {
            try
            {
                var config = new ConfigurationOptions
                {
                    EndPoints = { _redisEndPoint, "6379" },
                    AbortOnConnectFail = false
                };

                LazyConnection = new Lazy<ConnectionMultiplexer>(() =>
                {
                    return ConnectionMultiplexer.Connect(config);
                });
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }
        public ConnectionMultiplexer Connection
        {

            get
            {
                return LazyConnection.Value;
            }
        }

        public IDatabase Connect()
        {
            try
            {
                return Connection.GetDatabase();
            }
            catch (Exception ex)
            {
                // Failures are logged and then passed on to the caller.
                Logger.Write(ex);
                throw ex;
            }

        }

        public void Dispose()
        {

        }
    }
}
