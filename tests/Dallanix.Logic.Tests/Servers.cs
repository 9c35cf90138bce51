using System;
using System.Diagnostics;
using System.IO;
using System.Data.SQLite;
using Dallanix.Logic.MigrateProject.Logics;
using Nancy;
using Nancy.TinyIoc;
using Xunit;

namespace Dallanix.Logic.Tests
{
    /// <summary>
    /// What the jobs talk to, set up once for the test run: the MongoDB stand-in on a free port, a new
    /// SQLite file with the schema laid on it, and Redis on 127.0.0.1:6379 (started by .ci/run). The
    /// settings point at them through environment variables, which override the settings file.
    /// </summary>
    public sealed class Servers : IDisposable
    {
        private readonly Process _mongo;

        public Servers()
        {
            var server = Path.Combine(AppContext.BaseDirectory, "MongoServer.dll");
            _mongo = Process.Start(new ProcessStartInfo("dotnet", "\"" + server + "\" 0")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            var banner = _mongo.StandardOutput.ReadLine() ?? string.Empty;
            var mongo = "mongodb://127.0.0.1:" + banner.Substring(banner.LastIndexOf(':') + 1);
            Environment.SetEnvironmentVariable("MongodbConnectionString", mongo);
            Environment.SetEnvironmentVariable("GLMongodbConnectionString", mongo);

            DatabaseFile = Path.Combine(Path.GetTempPath(), "dallanix-tests-" + Guid.NewGuid().ToString("N") + ".sqlite");
            using (var connection = new SQLiteConnection("Data Source=" + DatabaseFile))
            {
                connection.Open();
                foreach (var script in new[] { "Dallanix.Data/Schema/schema.sql", "Dallanix.Data/Schema/views.sql", "Dallanix.Data/Schema/seed.sql", "example-signup.sql" })
                {
                    using (var command = new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, script)), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            Environment.SetEnvironmentVariable("InvoicingEntities", "Data Source=" + DatabaseFile + ";Foreign Keys=True");

            // The caches of company 1 from an earlier run would not match this run's new database.
            var endpoint = Core.Util.ConfigurationManager.GetAppSetting("RedisConnection");
            using (var redis = StackExchange.Redis.ConnectionMultiplexer.Connect(endpoint + ",allowAdmin=true"))
            {
                redis.GetServer(endpoint).FlushDatabase();
            }

            _bootstrapper = new Bootstrapper();
            _bootstrapper.Initialise();
            // The company's chart of accounts comes from the code's own logic, as a new company's does.
            using (var container = Request())
            {
                container.Resolve<MigrateAccountingLogic>().GenerateChartOfAccounts();
            }
        }

        private readonly Bootstrapper _bootstrapper;

        /// <summary>
        /// The container of one request in the example company (1) by the named user (by default the
        /// example's owner, user 1), as Nancy builds it.
        /// </summary>
        public TinyIoCContainer Request(string userName = "owner@example.com")
        {
            var context = new NancyContext { CurrentUser = new User { UserName = userName } };
            context.Request.Headers["CompanyId"] = "1";
            return _bootstrapper.GetRequestContainer(context);
        }

        private class User : IUserIdentity
        {
            public string UserName { get; set; }

            public System.Collections.Generic.IEnumerable<string> Claims
            {
                get { return new string[0]; }
            }
        }

        public string DatabaseFile { get; private set; }

        public void Dispose()
        {
            if (!_mongo.HasExited)
            {
                _mongo.Kill();
            }
            File.Delete(DatabaseFile);
        }
    }

    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<Servers>
    {
    }
}
