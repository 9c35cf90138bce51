/*
 * Types the chart-of-account handler as IDataHandler<ChartOfAccount> without adding members.
 */
namespace Dallanix.Data.Interfaces
{
    public interface IChartOfAccountDataHandler : IDataHandler<ChartOfAccount>
    {
    }
}
