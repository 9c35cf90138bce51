/*
 * Declares the contract for building and persisting journal entries from a business document:
 * debit and credit lines are added against chart-of-account ids, then saved, voided, deleted or
 * reset by reference document type and id. Settable properties carry the document types, date and
 * rounding account used while entries are built.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Mongo;
using Dallanix.Data.Models;

namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// Methods that take an IDocumentModel receive both the T and TJson forms of a document through
    /// that one parameter.
    /// </summary>
    public interface IBookOfAccountService<T, TJson>
                                                         where T : IDocument
                                                         where TJson : IMongoDocument
    {
        DocumentTypes GLdocumentType { get; set; }
        DocumentTypes BusinessDocumentType { get; set; }
        List<BookOfAccount> BookOfAccount { get; set; }
        bool IsSave { get; set; }
        DateTime DocumentDate { get; set; }
        Int64 AdjustRoundingChartId { get; set; }

        /// <summary>
        /// Both description parameters are optional and default to empty strings.
        /// </summary>
        void AddDebit(IDocumentModel<T, TJson> document, Int64 chartOfAccountId, decimal Value, string descriptionTH = "", string descriptionEN = "");
        void AddCredit(IDocumentModel<T, TJson> document, Int64 chartOfAccountId, decimal Value, string descriptionTH = "", string descriptionEN = "");
        void AddRemainingCollection(IPayableDocument document,
                                                 IDictionary<Int32, Int64> systemChartOfAccounts,
                                                 decimal grandTotal, string descriptionTH = "", string descriptionEN = "");
        int Save(IDocumentModel<T, TJson> document, CreateUpdateMode mode);

        int Void(DocumentTypes ReferenDocumentType, long ReferenDocumentId);
        int Delete(DocumentTypes ReferenDocumentType, long ReferenDocumentId);
        int VoidPayment(DocumentTypes JVDocumentType, DocumentTypes ReferenDocumentType, long ReferenDocumentId);
        int Reset(IDocumentModel<T, TJson> document);
        /// <summary>
        /// Builds text from the mode, both document forms and a culture; payment method defaults to
        /// Cash.
        /// </summary>
        string getDescription(CreateUpdateMode mode, IDocument document, IMongoDocument mongoDocument, DocumentTypes ReferenDocumentType, DocumentTypes documentTypes, CultureType cultureTyp, PaymentMethod paymentMethod = PaymentMethod.Cash);

        bool IsContainCashOnHand(Int64 referenceId, DocumentTypes referenceDocumentType, Int64 cashOnHandChartOfAccountId);
        JournalEntry ReComplie(IDocumentModel<T, TJson> document);

        bool IsBLAccountingRule { get; set; }
        bool IsPurchaseVATExtra { get; set; }
        void SetBLAccountingDocument(     Int64 billingNoteId);
        /// <summary>
        /// Its result is a pair of JournalEntry lists; SaveByYearMonth takes a single such list
        /// with a mode.
        /// </summary>
        Tuple<List<JournalEntry>, List<JournalEntry>> PrepareCreateUpdate(IDocumentModel<T, TJson> document, CreateUpdateMode mode);
        int SaveByYearMonth(List<JournalEntry> document, CreateUpdateMode mode);
    }
}
