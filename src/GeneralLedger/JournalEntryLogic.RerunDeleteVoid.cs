/*
 * Reruns of a source document retire the journal entries already posted for it. Only entries in
 * Save or VoidedEditing status are picked, matched on the current company, reference id and
 * document type. Deleting flags each of them DELETE, then removes the book-of-account lines of
 * every DELETE-flagged entry of the document. Voiding stamps status, user and time on each entry
 * and voids its book-of-account lines one entry at a time.
 */
using AutoMapper;
using Dallanix.Data;
using Dallanix.Data.Interfaces;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Core.Extensions;
using Dallanix.CurrentProfile;
using MongoDB.Bson;
using Dallanix.Data.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Dallanix.Logic.GeneralLedger
{
    public partial class JournalEntryLogic : IJournalLogic
    {
        /// <summary>
        /// A deleted document's rerun entries are flagged deleted and their ledger lines removed.
        /// </summary>
        public void RerunDeleteJournalEntry(long documentId, DocumentTypes documentType)
        {
            // Entries already Void or DELETE are not picked up again, so a second call on the same
            // document finds nothing to re-flag.
            foreach (var jv in FindRerunJournalEntries(documentId, documentType))
            {
                jv.Status = JournalEntryStatus.DELETE;
                // The entry is saved before it is detached, so the DELETE status is stored before
                // the entity leaves the handler.
                _journalEntryHandler.Save(CreateUpdateMode.Full, jv);
                _journalEntryHandler.Detached(jv);
            }

            // This runs after the loop so its DELETE query sees the entries just flagged, as well
            // as any flagged for this document by earlier calls.
            ReRunDelete(documentId, documentType);
        }

        public void RerunVoidJournalEntry(long documentId, DocumentTypes documentType)
        {
            // ToArray turns the list into the params array that ReRunVoid takes; an empty list
            // voids nothing.
            ReRunVoid(FindRerunJournalEntries(documentId, documentType).ToArray());
        }

        private List<JournalEntry> FindRerunJournalEntries(long documentId, DocumentTypes documentType)
        {
            // Sorting by Id makes callers handle entries in ascending id order.
            return _journalEntryHandler.FindList(j => j.CompanyId == _currentProfile.Company.Id
                                                    && (j.Status == JournalEntryStatus.Save || j.Status == JournalEntryStatus.VoidedEditing)
                                                    && j.ReferenceId == documentId
                                                    && j.ReferenceDocumentType == documentType)
                                        .OrderBy(j => j.Id).ToList();
        }

        /// <summary>
        /// Entries left over from an earlier run are voided together with their ledger lines.
        /// </summary>
        private void ReRunVoid(params JournalEntry[] journalEntries)
        {
            foreach (var jv in journalEntries)
            {
                jv.Status = JournalEntryStatus.Void;
                jv.VoidedBy = _currentProfile.User.Id;
                // DateTime.Now records local server time, not UTC.
                jv.VoidedOn = DateTime.Now;
                _journalEntryHandler.Save(CreateUpdateMode.Full, jv);
                _journalEntryHandler.Detached(jv);
                // Each entry's ledger lines are voided right after that entry is saved, so a
                // failure partway leaves earlier entries fully voided.
                _bookOfAccountMongoHandler.VoidBookOfAccount(_currentProfile.Company.Id, jv.Id);
            }
        }

        /// <summary>
        /// Removes the ledger lines of the document's entries that are flagged deleted.
        /// </summary>
        private void ReRunDelete(long documentId, DocumentTypes referenceDocumentType)
        {
            // This query is not limited to entries flagged by the current call; every DELETE entry
            // for the document has its ledger lines deleted again.
            var deleted = _journalEntryHandler.FindList(j => j.CompanyId == _currentProfile.Company.Id
                                                    && j.Status == JournalEntryStatus.DELETE
                                                    && j.ReferenceId == documentId
                                                    && j.ReferenceDocumentType == referenceDocumentType).ToList();
            foreach (var jv in deleted)
            {
                _bookOfAccountMongoHandler.DeleteBookOfAccount(_currentProfile.Company.Id, jv.Id);
            }
        }
    }
}
