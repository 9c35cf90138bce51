/*
 * Pairs a depreciation detail record with its depreciation amount for one month.
 */
using Dallanix.Data.Models;

namespace Dallanix.Logic.Models
{
    public class DepreciationDetailSummary
    {
        public Data.Models.DepreciationDetail DepreciationDetail { get; set; }
        public decimal MonthDepreciationAmount { get; set; }
    }
}
