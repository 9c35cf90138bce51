/*
 * Declares journal entry operations: FindResultBy and FindBy queries, serial and draft number
 * lookups, and reading system journal entries by reference id and DocumentTypes. Batch create,
 * update, delete and void calls each return a Tuple of a bool and an IList<JournalEntry>, and a
 * group of Rerun methods works from document ids.
 */
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Models.SimpleModel;
using Dallanix.Logic.Interfaces.GeneralLedger;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.GeneralLedger.Interfaces
{
    public interface IJournalLogic
    {
        IJournalListResult FindResultBy(SimpleQuery _searchQuery, string culture);
        SimpleList<JournalEntry> FindBy(SimpleQuery _searchQuery);

        /// <summary>
        /// The serial comes back typed as object, so callers must cast it. documentdate is
        /// nullable.
        /// </summary>
        object GetLastDocumentSerial(DocumentTypes documentType, DateTime? documentdate);

        string GetLastDraftNumber(DocumentTypes documentType);

        IList<BookOfAccountIndex> CreateBookOfAccountIndex(JournalEntry journalEntry, BookOfAccount bookOfAccount);

        JournalEntry GetSystemJournalEntry(long referenceId, DocumentTypes referenceDocumentType);

        List<JournalEntry> GetSystemJournalEntryList(long referenceId, DocumentTypes referenceDocumentType);

        Tuple<bool, IList<JournalEntry>> CreateJournalEntry(IList<JournalEntry> JournalEntries);

        /// <summary>
        /// IsPurchaseVATExtra defaults to false, so a call that passes only the list gets false.
        /// </summary>
        Tuple<bool, IList<JournalEntry>> UpdateSystemJournalEntry(IList<JournalEntry> JournalEntries, bool IsPurchaseVATExtra = false);

        /// <summary>
        /// documentIds is a params array, so any number of ids can follow documentType; VoidPayment
        /// and VoidSystemJournalEntry take their ids the same way.
        /// </summary>
        Tuple<bool, IList<JournalEntry>> DeleteSystemJournalEntry(DocumentTypes documentType, params long[] documentIds);

        Tuple<bool, IList<JournalEntry>> VoidPayment(DocumentTypes JVdocumentType, DocumentTypes documentType, params long[] documentIds);

        Tuple<bool, IList<JournalEntry>> VoidSystemJournalEntry(DocumentTypes documentType, params long[] documentIds);

        Tuple<bool, IList<JournalEntry>> UpdateSystemJournalEntryByYearMonth(IList<JournalEntry> JournalEntries);

        long RerunSupplierInvoiceJournalEntry(long documentId, long jvAwaitId, JournalEntry jvSupplierInvoice, bool isPaid = false);

        long RerunAwaitJournalEntry(long documentId, JournalEntry _jv, bool isPaid = false);

        void RerunDeleteJournalEntry(long documentId, DocumentTypes documentType);

        /// <summary>
        /// jvSupplierInvoice is optional here and defaults to null, while
        /// RerunSupplierInvoiceJournalEntry requires it.
        /// </summary>
        bool RerunPaidJournalEntry(long documentId, JournalEntry jvAwait, JournalEntry jvPaid, JournalEntry jvSupplierInvoice = null);

        void RerunVoidJournalEntry(long documentId, DocumentTypes documentType);
    }
}
