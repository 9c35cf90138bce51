/*
 * Holds accounting documents and related rows for migration. A document carries payment, tax and
 * total fields, its items, and references to linked documents kept as serialized text. The file
 * also defines per-document totals and stock card entries. The two helper methods turn the stored
 * reference text back into DocRef lists on demand.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Dallanix.Logic.MigrateProject.Models
{
    /// <summary>
    /// A flat record of one document. Nullable members such as Fees, ChequeDate and the withheld
    /// values can be absent, while the non-nullable amounts default to zero.
    /// </summary>
    public class AccountingDocument
    {
        public long CompanyId { get; set; }
        public long DocumentId { get; set; }
        public DocumentTypes DocumentType { get; set; }

        public string DocumentSerial { get; set; }
        public string MongoId { get; set; }
        public DateTime PublishedOn { get; set; }
        public int Status { get; set; }
        public bool IsBatchDocument { get; set; }
        public DateTime? PaymentDate { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public decimal Collected { get; set; }
        public decimal VatAmount { get; set; }
        public decimal GrandTotal { get; set; }
        public string AccountNumber { get; set; }
        public string AccountName { get; set; }
        public decimal? Fees { get; set; }
        public DateTime? ChequeDate { get; set; }
        public decimal? PaymentWithheldPercentage { get; set; }
        public decimal? PaymentWithheldAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        /// <summary>
        /// Holds a serialized list of DocRef; GetUpgradeDocuments parses it.
        /// </summary>
        public string UpgradeDocuments { get; set; }
        public string OriginalDocuments { get; set; }
        public List<AccountingDocumentItem> Items { get; set; }
        public DateTime JVIssuedDate { get; set; }
        public decimal? InlineDiscountAmount { get; set; }

        /// <summary>
        /// Parses UpgradeDocuments on every call with no caching, so edits to the returned list are
        /// not written back to the string.
        /// </summary>
        public List<DocRef> GetUpgradeDocuments()
        {
            var obj = Core.CustomJavaScriptSerializer.Deserialize<List<DocRef>>(UpgradeDocuments);
            return obj;
        }
        /// <summary>
        /// Works the same as GetUpgradeDocuments, but for OriginalDocuments.
        /// </summary>
        public List<DocRef> GetOriginalDocuments()
        {
            var obj = Core.CustomJavaScriptSerializer.Deserialize<List<DocRef>>(OriginalDocuments);
            return obj;
        }
    }

    /// <summary>
    /// One entry of a serialized reference list: the id, serial, type and status of a linked
    /// document.
    /// </summary>
    public class DocRef
    {
        public long DocumentId { get; set; }
        public string DocumentSerial { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public int DocumentStatus { get; set; }
    }

    /// <summary>
    /// Per-document figures: dates, a VAT-inclusive flag, and amount columns for after discount,
    /// exempt, vatable, VAT, without VAT and grand total.
    /// </summary>
    public class CumulativeDocumentItem
    {
        public long DocumentId { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public string DocumentSerial { get; set; }
        public bool DocumentVatInclusive { get; set; }
        public DateTime DocumentPublishedOn { get; set; }
        public DateTime DocumentDuedate { get; set; }
        public decimal DocumentTotalAfterDiscount { get; set; }
        public decimal DocumentExemptAmount { get; set; }
        public decimal DocumentVatableAmount { get; set; }
        public decimal DocumentVat { get; set; }
        public decimal DocumentTotalWithoutVat { get; set; }
        public decimal DocumentGrandTotal { get; set; }
    }

    /// <summary>
    /// One stock card row that ties a product to a document line through DocumentId and RowIndex.
    /// It carries the quantities, prices and stock and value figures for that row.
    /// </summary>
    public class InventoryStockCard
    {
        public long Id { get; set; }
        public int ReverseTransactionNo { get; set; }
        public long CompanyId { get; set; }
        public long ProductId { get; set; }
        public int TransactionNo { get; set; }
        public string ProductName { get; set; }
        public string ProductCode { get; set; }
        public long ContactId { get; set; }
        public string ContactName { get; set; }
        public DateTime PublishedOn { get; set; }
        public DateTime DocumentCreatedOn { get; set; }
        public string DocumentSerial { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public long DocumentId { get; set; }
        public int RowIndex { get; set; }
        public InventoryType InventoryType { get; set; }
        public decimal DocumentQuantity { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Discount { get; set; }
        public decimal AvgPurchasePrice { get; set; }
        public decimal AvgSellingPrice { get; set; }
        public decimal StockOnHand { get; set; }
        public string ReasonDescription { get; set; }
        public string Remarks { get; set; }
        public long UnitId { get; set; }
        public string UnitName { get; set; }
        public decimal LastQuantityOnHand { get; set; }
        public decimal LeftInStock { get; set; }
        public decimal TotalValue { get; set; }
        public bool? ReferenceInvoice { get; set; }
    }
}
