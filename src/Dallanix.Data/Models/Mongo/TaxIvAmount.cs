namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// The totals worked out from the lines of a billed invoice; the InChartOfAccount amounts
    /// cover only the lines booked to an account of the company's chart.
    /// </summary>
    public class TaxIvAmount : InvoiceTaxAmount
    {
        public decimal BeforeDiscountInChartOfAccount { get; set; }
        public decimal BillDiscountInChartOfAccount { get; set; }
        public decimal BillWhtAmountInChartOfAccount { get; set; }
    }
}
