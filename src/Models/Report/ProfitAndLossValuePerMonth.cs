/*
 * One month's profit and loss entry, identified by number and name, with income, payment, expense,
 * tax and note amounts and a result value.
 */
namespace Dallanix.Logic.Models.Report
{
    public class ProfitAndLossValuePerMonth
    {
        public int monthId { get; set; }
        public string monthName { get; set; }
        public decimal incomePerMonth { get; set; }
        public decimal incomePaidPerMonth { get; set; }
        public decimal poPaidPerMonth { get; set; }
        public decimal riPerMonth { get; set; }
        public decimal expensePerMonth { get; set; }
        public decimal withholdingTaxPerMonth { get; set; }
        public decimal creditNoteMonthly { get; set; }
        public decimal collectedDebitNoteMontly { get; set; }
        public decimal totalDebitNoteMonthly { get; set; }
        /// <summary>
        /// Stored as assigned; it is not derived from the other amounts here.
        /// </summary>
        public decimal profitAndLoss { get; set; }
    }
}
