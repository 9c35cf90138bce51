/*
 * A dashboard cache whose entries are addressed by a dashboard type together with a SimpleQuery;
 * Remove takes no arguments.
 */
using Dallanix.Logic.Services;

namespace Dallanix.Logic.Interfaces
{
    public interface IRedisDashboardsService
    {
        void Remove();
        void SetHashData(object data, RedisDashboardsService.DashboardType key, SimpleQuery query);
        string GetValue(RedisDashboardsService.DashboardType key, SimpleQuery query);
    }
}
