/*
 * Contract that hands out a Redis IDatabase; being IDisposable, it must be disposed by its owner.
 */
using StackExchange.Redis;
using System;

namespace Dallanix.Logic.Interfaces.Service
{
    public interface IRedisService : IDisposable
    {
        IDatabase Connect();
    }    
}
