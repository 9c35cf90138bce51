/*
 * Implements IRedisService without state by passing Connect through to the static
 * RedisService.Connect. Dispose releases nothing.
 */
using Dallanix.APIClient;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;
using Microsoft.AspNet.Identity;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Dallanix.Logic.Services
{
    public class RedisService2 : IRedisService
    {

        public RedisService2()
        {

        }
        public IDatabase Connect()
        {
            return RedisService.Connect();

        }

        public void Dispose()
        {

        }
    }
}
