/*
 * Expense record with text fields for company, date and document details, plus decimal amounts.
 */
namespace Dallanix.Logic.Models
{
    public class HistoryExpenseRequest
    {
        public string Address { get; set; }
        public string Branch { get; set; }
        public string Company { get; set; }
        public string Date { get; set; }
        public string Details { get; set; }
        public string DocType { get; set; }
        public string Group { get; set; }
        public string Invoice_num { get; set; }
        public decimal Subtotal { get; set; }
        public decimal Tax_id { get; set; }
        public decimal Total { get; set; }
        public decimal Vat { get; set; }
        /// <summary>
        /// These two are public fields, not properties, and are decimals like the amounts above.
        /// </summary>
        public decimal ExpenseCategoryViewType;
        public decimal ExpCatagories;
    }
}
