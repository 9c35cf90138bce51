using Dallanix.Data;
using Dallanix.Logic.Logics.Charts;
using System.Collections.Generic;

namespace Dallanix.Logic.Interfaces
{
    /// <summary>
    /// Contract for the chart data grouped by month on the dashboard.
    /// </summary>
    public interface IChartLogic
    {
        /// <summary>
        /// One row per month of the period; isVat picks which figures go into the totals.
        /// </summary>
        List<DocumentTotalMonthlyModel> GetChartData(FilterChart filterChart, bool isVat);
    }
}
