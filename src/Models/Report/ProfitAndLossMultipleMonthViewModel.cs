/*
 * Profit and loss figures for one year and month. Member names are lower camel case and are used
 * as written.
 */
namespace Dallanix.Logic.Models.Report
{
    public class ProfitAndLossMultipleMonthViewModel
    {
        public int year { get; set; }
        public int month { get; set; }
        public decimal income { get; set; }
        public decimal incomePaid { get; set; }
        public decimal poPaid { get; set; }
        public decimal ri { get; set; }
        public decimal expense { get; set; }
        public decimal withholdingTax { get; set; }
        public decimal creditNoteMonthly { get; set; }
        public decimal totalDebitNoteMonthly { get; set; }
        public decimal collectedDebitNoteMontly { get; set; }
        /// <summary>
        /// Holds whatever total is assigned; nothing here computes it from the other fields.
        /// </summary>
        public decimal total { get; set; }
    }
}
