/*
 * Records one stock movement of a product in a company as a Mongo document. It holds the product
 * and unit, the movement type, the document and contact behind it, the quantities, unit price,
 * discount and stock on hand. It also carries flags for oversold, migrated and excluded movements.
 */
using System;
using Dallanix.Data.Mongo;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data
{
    /// <summary>
    /// One stock movement of a product (GL Mongo database).
    /// </summary>
    [BsonIgnoreExtraElements]
    public class MongoProductInventory : ISimpleMongoDocument
    {
        public ObjectId Id { get; set; }
        public long CompanyId { get; set; }
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public string UnitName { get; set; }
        public InventoryType Type { get; set; }
        public long DocumentId { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public string DocumentSerial { get; set; }
        public DateTime DocumentCreatedOn { get; set; }
        public DateTime PublishedOn { get; set; }
        public long ContactId { get; set; }
        public string ContactName { get; set; }
        /// <summary>
        /// Quantity and DocumentQuantity are kept apart, so the moved amount can differ from the
        /// amount on the source document.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal DocumentQuantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Discount { get; set; }
        public decimal StockOnHand { get; set; }
        public bool IsOverSold { get; set; }
        public bool IsMigrate { get; set; }
        public bool ExcludeCalculate { get; set; }
        public bool? ReferenceInvoice { get; set; }
        /// <summary>
        /// Reason is nullable, so only some movements carry one; ReasonDescription and Remarks are
        /// free text.
        /// </summary>
        public AdjustInventoryReason? Reason { get; set; }
        public string ReasonDescription { get; set; }
        public string Remarks { get; set; }
    }
}
