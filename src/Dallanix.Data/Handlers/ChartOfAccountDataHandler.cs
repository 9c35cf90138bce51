/*
 * Data handler for ChartOfAccount rows; all of its queries and saves come from the generic
 * DataHandler.
 */
using Dallanix.Data.Interfaces;

namespace Dallanix.Data.Handlers
{
    public class ChartOfAccountDataHandler : DataHandler<ChartOfAccount>, IChartOfAccountDataHandler
    {
        public ChartOfAccountDataHandler(InvoicingEntities context)
            : base(context)
        {
        }
    }
}
