/*
 * Exposes the current company, user, package configuration and subscription read-only, plus a
 * permission check against a ModulePermission.
 */
using Dallanix.Data;

namespace Dallanix.Logic
{
    public interface IBaseAccountingHubModel
    {
        Company CurrentCompany { get; }

        User CurrentUser { get; }

        PackageConfiguration PackageConfiguration { get; }

        CompanySubscription Subscription { get; }

        bool HasPermission(ModulePermission _modulePermission);
    }
}
