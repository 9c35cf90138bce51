using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces.Document;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Tax Document Type.
    /// </summary>
    public class TaxDocumentResult : TaxDocument, IDocumentResult
    {
        /// <summary>
        /// Document's recordId
        /// </summary>
        public long RecordId { get; set; }
        /// <summary>
        /// Referenced Document to display in Document's Summary List.
        /// from previous Document relation.
        /// </summary>
        public List<DocumentReference> ReferencedToMe { get; set; }
        /// <summary>
        /// Referenced Document to display in Document's Summary List.
        /// from another Document's relation.
        /// </summary>
        public List<DocumentReference> ReferencedByMe { get; set; }
        /// <summary>
        /// Referenced Document Id when Convert Document via HEAP.
        /// </summary>
        public dynamic RefDocuments { get; set; }
        /// <summary>
        /// Editable Status of Document when open document [FULL , VIEW , DELETE]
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
        /// Document Type e.g.(BUY = 1 << 25)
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
        /// Document Is Generate From Heap.
        /// </summary>
        public bool IsBatchDocument { get; set; }

        /// <summary>
        /// when Document Type is Delivery Document.While this document will sale some product
        /// its could OverSold, this list will notify user that current choose product is not sufficient to this document.
        /// </summary>
        public List<StockCard> OverSoldProduct { get; set; }

        /// <summary>
        /// Attachment
        /// </summary>
        public List<Media> Media { get; set; }

        /// <summary>
        /// no longer in used Total without Vat.
        /// </summary>
        public decimal TotalWithoutVat { get; set; }

        /// <summary>
        /// document with status and ccount rule type.
        /// </summary>
        public RuleCompileStatus RuleCompileStatus { get; set; }


        /// <summary>
        /// Display in Document Summary Area.
        /// </summary>
        public List<JournalEntryReference> JournalEntryReferences { get; set; }


        /// <summary>
        /// Checking this document is determite Withholding Tax. To be used in Genearate WHT.
        /// </summary>
        public List<PartialReference> PartialReference { get; set; }


        /// <summary>
        /// Checking this document is determite Withholding Tax. To be used in Genearate WHT.
        /// </summary>
        public List<PartialReference> DepositReference { get; set; }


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
        /// The contact tax id that was used to create this document.
        /// </summary>
        public string ContactNumberFax { get; set; }


        /// <summary>
        /// Records whether the contact side or the company side of the document was changed.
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
        /// Migreation created Document by date.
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
        /// Same flag as on DocumentResult, so both result types expose the same shape.
        /// </summary>
        public bool IsAssetExpenseItem { get; set; }

        /// <summary>
        /// Document is deposit or not
        /// </summary>
        public bool? IsDeposit { get; set; }
        public bool IsReCalculate { get; set; }
        public decimal TotalAfterDiscount { get; set; }
        public string ProvidentFundNumber { get; set; }
        public decimal? ProvidentFundAmount { get; set; }
        public string TaxPayment { get; set; }
        public string TaxPaymentOthers { get; set; }
    }
}
