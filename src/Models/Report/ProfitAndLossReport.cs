/*
 * Report model holding a single sales amount.
 */
namespace Dallanix.Logic.Models.Report
{
    public class ProfitAndLossReport
    {
        public decimal sales { get; set; }
    }
}
