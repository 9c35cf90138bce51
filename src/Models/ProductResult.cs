using Dallanix.Data;
using MongoDB.Bson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Product API result.
    /// </summary>
    public class ProductResult
    {
        /// <summary>
        /// Product ID.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Product Type  enum(0 = Non Inventory, 1 = Service, 2 = Inventory)
        /// </summary>
        public ProductTypes Type { get; set; }

        /// <summary>
        /// Product Code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Product English Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Product Bar Code.
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// Product's Image Object. type Image.
        /// </summary>
        public ImageResult Image { get; set; }

        /// <summary>
        /// Product's Buy Vat Type default (NonVat)
        /// </summary>
        public VatTypes BuyVatType { get; set; }

        /// <summary>
        /// Product's Buy Price.
        /// </summary>
        public decimal BuyPrice { get; set; }

        /// <summary>
        /// Product's Buy Price With Tax
        /// </summary>
        public decimal BuyPriceWithVat { get; set; }

        /// <summary>
        /// Product's Buy Description
        /// </summary>
        public string BuyDescription { get; set; }

        /// <summary>
        /// Product's Buy Chart Of Account Id
        /// </summary>
        public long? BuyChartOfAccountId { get; set; }

        /// <summary>
        /// Product's ChartOfAccount Local Name for Buy
        /// </summary>
        public string BuyChartOfAccountNameLocal { get; set; }

        /// <summary>
        /// Product's ChartOfAccount Eng Name for Buy
        /// </summary>
        public string BuyChartOfAccountNameForeign { get; set; }

        /// <summary>
        /// Product's Sell Vat Type default (NonVat)
        /// </summary>
        public VatTypes SellVatType { get; set; }

        /// <summary>
        /// Product's Sell Price.
        /// </summary>
        public decimal SellPrice { get; set; }

        /// <summary>
        /// Product's Sell Price With Vat.
        /// </summary>
        public decimal SellPriceWithVat { get; set; }

        /// <summary>
        /// Product's Sell Description.
        /// </summary>
        public string SellDescription { get; set; }

        /// <summary>
        /// Product's Sell Chart Of Account Id
        /// </summary>
        public long? SellChartOfAccountId { get; set; }

        /// <summary>
        /// Product's ChartOfAccount Local Name for Sell
        /// </summary>
        public string SellChartOfAccountNameLocal { get; set; }

        /// <summary>
        /// Product's ChartOfAccount Eng Name for Sell
        /// </summary>
        public string SellChartOfAccountNameForeign { get; set; }    

        /// <summary>
        /// Product's Category ID.
        /// </summary>
        public long? CategoryId { get; set; }

        /// <summary>
        /// Product's Category Name.
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// Product's Unit ID.
        /// </summary>

        public long? UnitId { get; set; }

        /// <summary>
        /// Product's Unit Name
        /// </summary>
        public string UnitName { get; set; }

        /// <summary>
        /// Product's Non-Inventory. type Enum
        /// </summary>
        public ProductNonInventoryType? ProductNonInventoryType { get; set; }

        /// <summary>
        /// Product's Brought Forward On.
        /// </summary>
        public DateTime? BroughtForwardOn { get; set; }

        /// <summary>
        /// Product's Inventory Quantity Published On.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? InventoryPublishedOn { get; set; }

        /// <summary>
        /// Product's Inventory Quantity .
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? InventoryQuantity { get; set; }

        /// <summary>
        /// Product's Inventory Price.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? InventoryPrice { get; set; }

        /// <summary>
        /// Product's Inventory Total .
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? InventoryTotal { get; set; }

        /// <summary>
        /// Product's Inventory Remark.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string InventoryRemark { get; set; }

        /// <summary>
        /// Product's Average Buy Price.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? AverageBuyPrice { get; set; }

        /// <summary>
        /// Product's Average Sell Price.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? AverageSellPrice { get; set; }

        /// <summary>
        /// Product's Remaning Stock.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? RemainingStock { get; set; }

        /// <summary>
        /// Product's Total Vaalue in hand , (Remaining x Average sell Price)
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TotalValueInHand { get; set; }

        /// <summary>
        /// get Stock Card.Occurs when call API relate to Product Detail.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<StockCard> StockCard { get; set; }
    }
}
