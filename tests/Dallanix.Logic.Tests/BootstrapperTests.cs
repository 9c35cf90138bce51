/*
 * Opens one request container from the shared servers fixture and resolves each type registered in
 * it except NancyContext. A null result or an exception is recorded as the type's name and the
 * message of the inner exception when there is one. The closing assertion then names every broken
 * registration at once, one per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nancy;
using Xunit;

namespace Dallanix.Logic.Tests
{
    [Collection("servers")]
    public class BootstrapperTests
    {
        private readonly Servers _servers;

        public BootstrapperTests(Servers servers)
        {
            _servers = servers;
        }

        [Fact]
        public void EveryRegisteredServiceResolvesFromARequestContainer()
        {
            var failures = new List<string>();
            using (var container = _servers.Request())
            {
                foreach (var type in container.RegisteredTypes.Where(t => t != typeof(NancyContext)))
                {
                    try
                    {
                        Assert.NotNull(container.Resolve(type));
                    }
                    catch (Exception e)
                    {
                        failures.Add(type.Name + ": " + (e.InnerException ?? e).Message);
                    }
                }
            }
            Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
        }
    }
}
