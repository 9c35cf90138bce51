using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace Dallanix.Data
{
    /// <summary>
    /// Entity Framework runs InvoicingEntities on SQLite. The schema is created by a SQL script,
    /// never by Entity Framework.
    /// </summary>
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            var providerServices = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", providerServices);
            SetProviderServices("System.Data.SQLite.EF6", providerServices);
            SetDatabaseInitializer<InvoicingEntities>(null);
            AddInterceptor(new SQLiteCommandInterceptor());
            // An isolation level SQL Server has and SQLite lacks (a list's total reads uncommitted)
            // is taken as the nearest one SQLite has.
            SQLiteConnection.SharedFlags |= SQLiteConnectionFlags.MapIsolationLevels;
        }
    }
}
