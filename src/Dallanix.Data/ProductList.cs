/*
 * Maps a product: its code, name and barcode, its sell and buy prices with their VAT settings and
 * chart-of-account ids, its category, and its main and sub units. It also carries flags for
 * overselling and soft delete, and it reaches its company links through CompanyProduct rows.
 */
using System;
using System.Collections.Generic;

namespace Dallanix.Data
{
    public partial class ProductList
    {
        public long Id { get; set; }
        /// <summary>
        /// Aliases share their values: Item and Product store as Stock, 15, and Services and
        /// service store as Service, 14.
        /// </summary>
        public ProductTypes Type { get; set; }
        public string ProductCode { get; set; }
        public string Name { get; set; }
        public string BarCode { get; set; }
        public string Image { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Sell and buy prices are nullable, so a product may have no price set on either side.
        /// </summary>
        public decimal? UnitPrice { get; set; }
        public decimal? UnitPriceWithVat { get; set; }
        public bool IsVat { get; set; }
        public int VatRate { get; set; }
        public long? SellChartOfAccountId { get; set; }
        public string BuyDescription { get; set; }
        public decimal? BuyPrice { get; set; }
        public decimal? BuyPriceWithVat { get; set; }
        public bool IsBuyVat { get; set; }
        public int BuyVatRate { get; set; }
        public long? BuyChartOfAccountId { get; set; }
        /// <summary>
        /// CategoryId, MainUnitId and SubUnitId are the keys behind the ProductCategory,
        /// ProductMainUnit and ProductSubUnit navigations. Both unit navigations point at
        /// ProductUnit.
        /// </summary>
        public long? CategoryId { get; set; }
        public long? MainUnitId { get; set; }
        public decimal MainUnitAmount { get; set; }
        public long? SubUnitId { get; set; }
        public decimal SubUnitAmount { get; set; }
        public Dallanix.Logic.Models.ProductNonInventoryType? ProductNonInventoryType { get; set; }
        public DateTime? BroughtForwardOn { get; set; }
        public bool AllowOverSold { get; set; }
        public bool IsDelete { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }

        public virtual ProductCategory ProductCategory { get; set; }
        public virtual ProductUnit ProductMainUnit { get; set; }
        public virtual ProductUnit ProductSubUnit { get; set; }
        public virtual ICollection<CompanyProduct> CompanyProduct { get; set; }
    }
}
