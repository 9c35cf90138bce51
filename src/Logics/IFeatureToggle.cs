/*
 * Read-only boolean switches, one per cached data area; with no setters, their values come from
 * the implementation.
 */
namespace Dallanix.Logic.Logics
{
    public interface IFeatureToggle
    {
        bool IsDocumentReferenceCaching { get; }
        bool IsExpenseCategoryCaching { get; }
        bool IsProductCategoryCaching { get; }
        bool IsDashboardSaleByProductCaching { get; }
        bool IsChartOfAccountProductCaching { get; }
        bool IsBankCaching { get; }
    }
}
