namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// The totals of an invoice body: discount, withholding tax, VAT and grand total.
    /// </summary>
    public class InvoiceTaxAmount
    {
        public decimal BeforeDiscount { get; set; }
        public decimal BillDiscount { get; set; }
        public decimal BillDiscountPercent { get; set; }
        public decimal BillDiscountRateBase { get; set; }
        public decimal BillWhtPercent { get; set; }
        public decimal BillWhtRateBase { get; set; }
        public decimal BillWhtAmount { get; set; }
        public decimal NetAmount { get; set; }
        public decimal TotalVatAmount { get; set; }
        public decimal TotalAmount { get; set; }
    }
}
