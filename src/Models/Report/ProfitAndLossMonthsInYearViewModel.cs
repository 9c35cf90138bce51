/*
 * Groups one year's per-month profit and loss values.
 */
using System.Collections.Generic;

namespace Dallanix.Logic.Models.Report
{
    public class ProfitAndLossMonthsInYearViewModel
    {
        public int year { get; set; }
        public List<ProfitAndLossValuePerMonth> months { get; set; }
    }
}
