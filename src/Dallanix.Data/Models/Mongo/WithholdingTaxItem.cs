/*
 * Holds one withholding line of a certificate: the Total, VAT flags and rate, the tax rate, the
 * tax amount with and without VAT, and the amount withheld. It also holds the tax type and a
 * nullable income type.
 */
namespace Dallanix.Data.Models.Mongo
{
    public class WithholdingTaxItem
    {
        public int no { get; set; }
        public string Description { get; set; }
        public bool IsVat { get; set; }
        public bool IsVatInclusive { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TaxAmountNoVat { get; set; }
        public decimal TaxRate { get; set; }
        public decimal Total { get; set; }
        public decimal VatRate { get; set; }
        public decimal Withheld { get; set; }
        public TaxType TaxType { get; set; }
        public IncomeType? IncomeType { get; set; }
    }
}
