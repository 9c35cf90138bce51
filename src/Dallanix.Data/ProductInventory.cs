/*
 * Records one inventory entry for a product, taken from one row of a document: its quantity,
 * price, discount, total and VAT rate. The entry points back to that document by id, type and
 * serial.
 */
using System;

namespace Dallanix.Data
{
    public partial class ProductInventory
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public long ProductId { get; set; }
        public InventoryType Type { get; set; }
        /// <summary>
        /// DocumentId alone doesn't say which kind of document it is; DocumentType names the kind,
        /// and DocumentSerial and RowIndex narrow it to a row.
        /// </summary>
        public long DocumentId { get; set; }
        public DocumentTypes DocumentType { get; set; }
        /// <summary>
        /// Nullable, so null is a third state beside true and false.
        /// </summary>
        public bool? ReferenceInvoice { get; set; }
        public string DocumentSerial { get; set; }
        public int RowIndex { get; set; }
        public DateTime PublishedOn { get; set; }
        public DateTime DocumentCreatedOn { get; set; }
        public decimal Quantity { get; set; }
        public decimal Amount { get; set; }
        public decimal Count { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public decimal Total { get; set; }
        public int VatRate { get; set; }
        public bool MovingStock { get; set; }
        public bool IsDelete { get; set; }

        /// <summary>
        /// Navigation to the product that ProductId names.
        /// </summary>
        public virtual ProductList ProductList { get; set; }
    }
}
