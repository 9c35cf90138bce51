using Dallanix.Data;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
namespace Dallanix.Logic.Models
{
    /// <summary>
    /// StockCard Model represents Stock or Inventory transaction Data.
    /// </summary>
    public class StockCard
    {
        /// <summary>
        /// mongo id
        /// </summary>
        public ObjectId Id { get; set; }

        /// <summary>
        /// Product's ID.
        /// </summary>
        public long ProductId { get; set; }

        /// <summary>
        /// Product's English Name.
        /// </summary>
        public string ProductName { get; set; }
        
        /// <summary>
        /// Product's Code.
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// Inventory's ID.
        /// </summary>
        public long InventoryId { get; set; }

        /// <summary>
        /// Inventory's Type. (Document Type + inventory type)
        /// </summary>
        public InventoryType InventoryType { get; set; }

        /// <summary>
        /// Inventory's Published Date.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Inventory's Quantity
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// Inventory's Unit Id
        /// </summary>
        public long UnitId { get; set; }

        /// <summary>
        /// Inventory's Unit Price. 
        /// Buy - Payable Document UnitPrice
        /// Sell - Receivable Document UnitPrice
        /// Start / Add / Adjust - Inventory UnitPrice
        /// </summary>
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// Inventory's Unit Name.
        /// </summary>
        public string UnitName { get; set; }

        /// <summary>
        /// Inventory's Total 
        /// Buy - Payable Document Total
        /// Sell - Receivable Document Total
        /// Start / Add / Adjust - Inventory Total
        /// </summary>
        public decimal Total { get; set; }
        
        /// <summary>
        /// Inventory's Remaining Quantity on Document Date 
        /// </summary>
        public decimal Remaining { get; set; }
        
        /// <summary>
        /// Document's Id.(When document don't have Id is equal to 0)
        /// Document Type.Buy Vat - Purchase Invoice , NONVat - Document Purchase receipt 
        /// Document Type.Sell Vat - Sale Invoice or Credit Note, NonVat - Document Receipt Anount or Credit Note.
        /// </summary>
        public long DocumentId { get; set; }

        /// <summary>
        /// Document's Type .Document.Type Enum.
        /// </summary>
        public DocumentTypes DocumentType { get; set; }

        /// <summary>
        /// Document's Serial.
        /// </summary>
        public string DocumentSerial { get; set; }

        /// <summary>
        /// Document's could editable when Document Type are Payable or Receivable only.
        /// </summary>
        public bool AllowDelete { get; set; }

        /// <summary>
        /// Stock or Inventory's Remark .when inventory type are inventory.
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// Stock or Inventory's Reason for Adjust Stock.when inventory type is adjust.
        /// </summary>
        public AdjustInventoryReason Reason { get; set; }

        /// <summary>
        /// Contaact's Name.when document in the type of Receivable or Payable.
        /// </summary>
        public string ContactName { get; set; }

        /// <summary>
        /// Able to Delete product in selling from stock card.if Alrealdy sold can not be delete.
        /// </summary>
        public bool IsOverSold { get; set; }

        /// <summary>
        /// The row number of Product in the document , Index start with 0.
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// Reason description when Inventory Type is [Adjust]. Taken from [Dallanix.Data.Resources.LblInventroy.ResoureManager] With e.ToString().
        /// </summary>
        public string ReasonDescription { get; set; }

        /// <summary>
        /// AveragePricePerUnit  = Total / Quantity
        /// </summary>
        public decimal AveragePricePerUnit { get; set; }

        /// <summary>
        /// RemainingAmount
        /// </summary>
        public decimal RemainingAmount { get; set; }

        /// <summary>
        /// Transaction in WebUI Product Detail.
        /// </summary>
        public IList<StockCard> Transactions { get; set; }
    }
}
