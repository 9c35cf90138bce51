using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces.Document;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Document result with its references, status and totals.
    /// </summary>
    public class DocumentResult : MongoDocument, IDocumentResult
    {
        /// <summary>
        /// Document's recordId
        /// </summary>
        public long RecordId { get; set; }
        /// <summary>
        /// Documents referencing this document.
        /// </summary>
        public List<DocumentReference> ReferencedToMe { get; set; }
        /// <summary>
        /// Documents referenced by this document.
        /// </summary>
        public List<DocumentReference> ReferencedByMe { get; set; }
        /// <summary>
        /// Referenced Documents.
        /// </summary>
        public dynamic RefDocuments { get; set; }
        /// <summary>
        /// Editable Status of Document.
        /// </summary>
        public EditableStatus Editable { get; set; }
        /// <summary>
        /// Integer Value of Document Status
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// Display value of Document Status
        /// </summary>
        public string StatusString { get; set; }
        /// <summary>
        /// Document Type.
        /// </summary>
        public DocumentTypes DocumentType { get; set; }
        /// <summary>
        /// Able to Delete a Document
        /// </summary>
        public bool AllowDelete { get; set; }
        /// <summary>
        /// List of actions can be executed by User.
        /// </summary>
        public List<KeyValuePair<string, int>> Actions { get; set; }
        /// <summary>
        /// Vat Value.
        /// </summary>
        public decimal VatValue { get; set; }
        /// <summary>
        /// Vat Rate.
        /// </summary>
        public int VatRate { get; set; }
        /// <summary>
        /// Non Vat Value.
        /// </summary>
        public decimal NonVatValue { get; set; }
        /// <summary>
        /// Document Value.
        /// </summary>
        public decimal Value { get; set; }
        /// <summary>
        /// Inline Vat Value.
        /// </summary>
        public decimal InlineVatValue { get; set; }
        /// <summary>
        /// Inline Discount Value.
        /// </summary>
        public decimal InlineDiscountValue { get; set; }
        /// <summary>
        /// Attachment
        /// </summary>
        public List<Media> Media { get; set; }
        /// <summary>
        /// Document Is Generate From Heap.
        /// </summary>
        public bool IsBatchDocument { get; set; }
        /// <summary>
        /// Total without Vat.
        /// </summary>
        public decimal TotalWithoutVat { get; set; }
        /// <summary>
        /// Billed Balance.
        /// </summary>
        public decimal BilledBalance { get; set; }
        /// <summary>
        /// Unbilled Balance.
        /// </summary>
        public decimal UnbilledBalance { get; set; }
        /// <summary>
        /// Products that are not sufficient in stock for this document.
        /// </summary>
        public List<StockCard> OverSoldProduct { get; set; }
        /// <summary>
        /// Remaining Stock.
        /// </summary>
        public List<StockCard> RemainingStock { get; set; }
        /// <summary>
        /// Original Product Items.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ProductItem> OriginalProductItems { get; set; }
        /// <summary>
        /// Partial References.
        /// </summary>
        public List<PartialReference> PartialReference { get; set; }
        /// <summary>
        /// Deposit References.
        /// </summary>
        public List<PartialReference> DepositReference { get; set; }
        /// <summary>
        /// document with status and ccount rule type.
        /// </summary>
        public RuleCompileStatus RuleCompileStatus { get; set; }
        /// <summary>
        /// Display in Document Summary Area.
        /// </summary>
        public List<JournalEntryReference> JournalEntryReferences { get; set; }
        /// <summary>
        /// Flag to check whether contact document status is changed
        /// </summary>
        public bool ContactStateChange { get; set; }
        /// <summary>
        /// Flag to check whether company document status is changed
        /// </summary>
        public bool CompanyStateChange { get; set; }
        /// <summary>
        /// The contact address that was used to create the document.
        /// </summary>
        public string ContactOriginAddress { get; set; }
        /// <summary>
        /// Despite the name, TaxDocumentResult documents the matching property as the contact tax
        /// id used when the document was created.
        /// </summary>
        public string ContactNumberFax { get; set; }
        /// <summary>
        /// Records which side changed, contact or company, next to the ContactStateChange and
        /// CompanyStateChange flags.
        /// </summary>
        public DocumentContactCompanyChangeType DocumentContactCompanyChangeType { get; set; }
        /// <summary>
        /// Is document comes from migration service.
        /// </summary>
        public bool IsMigrate { get; set; }
        /// <summary>
        /// Migration created date time.
        /// </summary>
        public DateTime? MigrationCreatedOn { get; set; }
        /// <summary>
        /// Not nullable, unlike MigrationCreatedOn, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime DocumentCreatedOn { get; set; }
        /// <summary>
        /// Document that are deleted.
        /// </summary>
        public bool IsDelete { get; set; }
        /// <summary>
        /// Display Document is OverDue or not.
        /// </summary>
        public bool OverDue { get; set; }
        /// <summary>
        /// Document No.
        /// </summary>
        public long? DocumentSerialNoPrefix { get; set; }
        /// <summary>
        /// Reported next to RuleCompileStatus. The misspelled name is serialized as written.
        /// </summary>
        public bool IsComplieAccountingRule { get; set; }
        /// <summary>
        /// Same flag as PartialReference.IsPartialWithUpdateInventory, kept at the document level.
        /// </summary>
        public bool IsPartialWithUpdateInventory { get; set; }
        /// <summary>
        /// Related Supplier Invoices.
        /// </summary>
        public List<SupplierInvoiceResult> SupplierInvoices { get; set; }
        /// <summary>
        /// Status of the related entries in SupplierInvoices.
        /// </summary>
        public SupplierInvoiceStatus SupplierInvoiceStatus { get; set; }
        public bool IsBatchTaxFilingCreated { get; set; }
        /// <summary>
        /// Not nullable, so when IsBatchTaxFilingCreated is false this reads as DateTime.MinValue.
        /// </summary>
        public DateTime BatchTaxFilingClaimDate { get; set; }
        public int BatchTaxFilingNo { get; set; }
        public int BatchTaxFilingStatus { get; set; }
        public string BatchTaxFilingStatusString { get; set; }
        /// <summary>
        /// These PartialOriginal amounts hold the totals of the source document before the partial
        /// amount was applied.
        /// </summary>
        public decimal PartialOriginalSubTotal { get; set; }
        public decimal PartialOriginalDiscountAmount { get; set; }
        public decimal PartialOriginalDiscount { get; set; }
        public decimal PartialOriginalDiscountPercentage { get; set; }
        public decimal PartialOriginalTotalAfterDiscount { get; set; }
        public decimal TotalAfterDiscount { get; set; }
        public decimal PartialOriginalGrandTotal { get; set; }
        /// <summary>
        /// Same flag as on TaxDocumentResult.
        /// </summary>
        public bool IsAssetExpenseItem { get; set; }

        /// <summary>
        /// Document is deposit or not
        /// </summary>
        public bool? IsDeposit { get; set; }
    }
}
