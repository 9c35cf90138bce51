/*
 * Gives the settable shape of a document result on top of the two Mongo document contracts. It
 * covers identity and type, status as both an int and a string, edit and delete permissions, and
 * references in both directions. It also holds media, oversold stock cards, totals, and migration
 * and recalculation flags. Any consumer can overwrite any field, because every member has a
 * setter.
 */
using Dallanix.Data;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
namespace Dallanix.Logic.Interfaces.Document
{
    public interface IDocumentResult : IMongoDocument, ISimpleMongoDocument
    {
        long RecordId { get; set; }
        DocumentTypes DocumentType { get; set; }
        bool AllowDelete { get; set; }
        EditableStatus Editable { get; set; }
        int Status { get; set; }
        string StatusString { get; set; }
        /// <summary>
        /// This is typed as object, so a reader must cast it to whatever shape the implementation
        /// stores.
        /// </summary>
        object RefDocuments { get; set; }
        List<DocumentReference> ReferencedToMe { get; set; }
        List<DocumentReference> ReferencedByMe { get; set; }
        List<KeyValuePair<string, int>> Actions { get; set; }
        List<Media> Media { get; set; }
        List<StockCard> OverSoldProduct { get; set; }
        bool IsBatchDocument { get; set; }
        decimal TotalWithoutVat { get; set; }
        List<PartialReference> PartialReference { get; set; }
        List<PartialReference> DepositReference { get; set; }
        RuleCompileStatus RuleCompileStatus { get; set; }
        List<JournalEntryReference> JournalEntryReferences { get; set; }
        string ContactNumberFax { get; set; }
        string ContactOriginAddress { get; set; }
        bool ContactStateChange { get; set; }
        bool CompanyStateChange { get; set; }
        DocumentContactCompanyChangeType DocumentContactCompanyChangeType { get; set; }
        bool IsMigrate { get; set; }
        /// <summary>
        /// This is nullable while DocumentCreatedOn is not, so only the migration date can be
        /// absent.
        /// </summary>
        DateTime? MigrationCreatedOn { get; set; }
        DateTime DocumentCreatedOn { get; set; }
        bool IsDelete { get; set; }
        bool OverDue { get; set; }
        long? DocumentSerialNoPrefix { get; set; }
        bool IsAssetExpenseItem { get; set; }
        bool IsReCalculate { get; set; }
        decimal TotalAfterDiscount { get; set; }
        /// <summary>
        /// A nullable bool, so a document can be marked as a deposit, as not a deposit, or left
        /// unset.
        /// </summary>
        bool? IsDeposit { get; set; }
    }
}
