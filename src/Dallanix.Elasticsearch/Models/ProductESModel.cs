/*
 * Holds a product as ProductESHandler indexes and searches it, with copies of its sell and buy
 * accounts, sell unit and category nested inside.
 */
using System;
using Dallanix.Data;
using Dallanix.Logic.Models;

namespace Dallanix.Elasticsearch.Models
{
    /// <summary>A product as it is indexed for search; Id holds the product's numeric id as text.</summary>
    public class ProductESModel
    {
        /// <summary>
        /// Text because the handler indexes the document under this value; GetId turns it back into
        /// a number.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Searches and counts filter on this as companyId, so a document without the owner's id
        /// set is not found by them.
        /// </summary>
        public long CompanyId { get; set; }
        public ProductTypes Type { get; set; }
        public string ProductCode { get; set; }
        public string Name { get; set; }
        public string NameStandard { get; set; }
        public string NameICU { get; set; }
        public string BarCode { get; set; }
        public string Image { get; set; }
        public VatTypes SellVatType { get; set; }
        public decimal SellPrice { get; set; }
        public decimal SellPriceWithVat { get; set; }
        public string SellDescription { get; set; }
        /// <summary>
        /// UpdateChart rewrites this copy's code and names in place when the account changes.
        /// </summary>
        public ChartOfAccountESModel SellChartOfAccount { get; set; }
        /// <summary>
        /// The buy side is optional, so its VAT type and prices can be null, unlike the sell side.
        /// </summary>
        public VatTypes? BuyVatType { get; set; }
        public decimal? BuyPrice { get; set; }
        public decimal? BuyPriceWithVat { get; set; }
        public string BuyDescription { get; set; }
        public ChartOfAccountESModel BuyChartOfAccount { get; set; }
        public ItemOptionESModel SellUnit { get; set; }
        public ItemOptionESModel Category { get; set; }
        public ProductNonInventoryType? ProductNonInventoryType { get; set; }
        public DateTime? BroughtForwardOn { get; set; }
        public bool AllowOverSold { get; set; }
        public decimal StockOnHand { get; set; }

        public long GetId()
        {
            // Null text gives 0; non-numeric text throws FormatException, and a value beyond the
            // long range throws OverflowException.
            return Convert.ToInt64(Id);
        }
    }
}
