using System.Collections.Generic;
using Dallanix.Data.Models;

namespace Dallanix.Data
{
    /// <summary>
    /// The signed-in user of the request and the company the request works on.
    /// </summary>
    public interface ICurrentProfile
    {
        User User { get; }

        Company Company { get; }

        /// <summary>The company's latest subscription that is not canceled, expired or rejected, with its package.</summary>
        CompanySubscription Subscription { get; }

        /// <summary>The company's migration record, or null when it has not migrated.</summary>
        CompanyMigrations CompanyMigrations { get; }

        /// <summary>Where media files are found, ending with a separator.</summary>
        string MediaFolder { get; }

        /// <summary>Every advance permission of the user in the company, granted or not.</summary>
        Dictionary<ModulePermissionAdvance, bool> GetPermissions();

        bool HasPermission(ModulePermissionAdvance permission);

        bool HasPermission(ModulePermissionPayroll permission);
    }
}
