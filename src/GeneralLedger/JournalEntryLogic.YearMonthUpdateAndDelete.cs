/*
 * Keeps a source document's system-generated journal entries in step with it, in two stores: the
 * journal entry records and the book-of-account rows written through the Mongo handler. A source
 * document's entries are found by reference id and reference document type, and by journal
 * document type and month where the caller gives those. The update method creates, refreshes or
 * revives one entry per source month. The two delete methods mark every live entry for each source
 * document as DELETE, then void or remove its book-of-account rows. Around each Mongo step the
 * journal entry is saved with RuleCompileStatus set to UPDATE_TO_MONGO_LOCKED, then saved again
 * with UPDATE_TO_MONGO_UNLOCKED once the step is done.
 */
using Core.Extensions;
using Core.Util;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Resources;
using Dallanix.Elasticsearch;
using Dallanix.Logic.GeneralLedger.Interfaces;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public partial class JournalEntryLogic : IJournalLogic
    {
        /// <summary>
        /// Handles each incoming entry in one of three ways: it creates a new entry, updates the
        /// live system entry for the same month, or revives one that was blocked with
        /// NO_PERMISSION. The returned flag is true only when count reaches the number of incoming
        /// entries. For example, with two entries where one is created and the other's Save returns
        /// 1, count is 2 and the flag is true. The list passed in is returned as it was given, with
        /// its book-of-account rows changed in place.
        /// </summary>
        public Tuple<bool, IList<JournalEntry>> UpdateSystemJournalEntryByYearMonth(IList<JournalEntry> JournalEntries)
        {
            int count = 0;

            // The balance check covers the whole batch before any write, so an unbalanced batch
            // throws and nothing is saved.
            if (ValidateDebiCredit(JournalEntries))
            {
                foreach (JournalEntry jv in JournalEntries)
                {
                    // One timestamp per entry, so all its book-of-account rows share the same
                    // CreatedOn, and the same ApprovedOn when the date changed.
                    var updateDate = DateTime.Now;
                    // The time part is dropped, so the day comparison and PostedDate below work on
                    // calendar days only.
                    jv.DocumentDate = jv.DocumentDate.Date;
                    var isDifferentDate = false;
                    JournalEntry systemJv = null;

                    // Looks first for a live system entry, one neither NO_PERMISSION nor DELETE,
                    // with the same reference and type in the same year and month; the newest Id
                    // wins. Only the reference filter goes to the handler, and the year and month
                    // test runs in memory on what it returns. An incoming entry dated mid-month
                    // matches an entry dated any day of that month and year, but not one in the
                    // next month.
                    var commonJv = _journalEntryHandler.FindList(j =>
                                                                    j.Status != JournalEntryStatus.NO_PERMISSION
                                                                    && j.Status != JournalEntryStatus.DELETE
                                                                    && j.DocumentType == jv.DocumentType
                                                                    && j.ReferenceId == jv.ReferenceId
                                                                    && j.ReferenceDocumentType == jv.ReferenceDocumentType
                                                                    && j.IsSystemDocument).Where(j => j.DocumentDate.Year == jv.DocumentDate.Year && j.DocumentDate.Month == jv.DocumentDate.Month).OrderByDescending(a => a.Id).FirstOrDefault();

                    if (commonJv != null)
                    {
                        systemJv = commonJv;
                    }
                    else
                    {
                        // When no live entry exists, falls back to the oldest (lowest Id)
                        // NO_PERMISSION entry for the same reference and month, which the else
                        // branch below revives.
                        systemJv = _journalEntryHandler.FindList(j =>
                                                                    j.Status == JournalEntryStatus.NO_PERMISSION
                                                                    && j.DocumentType == jv.DocumentType
                                                                    && j.ReferenceId == jv.ReferenceId
                                                                    && j.ReferenceDocumentType == jv.ReferenceDocumentType
                                                                    && j.IsSystemDocument).Where(j => j.DocumentDate.Year == jv.DocumentDate.Year && j.DocumentDate.Month == jv.DocumentDate.Month).OrderBy(a => a.Id).FirstOrDefault();
                    }


                    // True for an empty row list, and for rows that all have Value 0, for example
                    // three rows each of 0. In that case no new entry is created and count does
                    // not go up.
                    bool isJournalEntryChartZero = jv.BookOfAccounts.Count == 0 //Journal entry can be null when delete payment
                                            || (jv.BookOfAccounts.Count > 0 && jv.BookOfAccounts.Count == jv.BookOfAccounts.Where(c => c.Value == 0).Count());

                    //ถ้าไม่มีข้อมูล ให้ทำการสร้าง
                    if (systemJv == null && !isJournalEntryChartZero)
                    {
                        CreateJournalEntry(new List<JournalEntry> { jv });
                        count++;
                    }
                    else if (systemJv != null)
                    {
                        isDifferentDate = jv.DocumentDate.Date == systemJv.DocumentDate.Date ? false : true;

                        // Live entry: the header fields are overwritten from the incoming entry,
                        // and its book-of-account rows are rebuilt in Mongo.
                        if (systemJv.Status != JournalEntryStatus.NO_PERMISSION)
                        {
                            systemJv.Description = jv.Description;
                            systemJv.DescriptionForeign = jv.DescriptionForeign;
                            systemJv.Reference = jv.Reference;
                            systemJv.Remarks = jv.Remarks;
                            systemJv.ReferenceId = jv.ReferenceId;
                            systemJv.ReferenceDocumentType = jv.ReferenceDocumentType;
                            systemJv.DocumentDate = jv.DocumentDate;
                            systemJv.ModifiedBy = _currentProfile.User.Id;
                            systemJv.ModifiedOn = DateTime.Now;
                            systemJv.ContactId = jv.ContactId;
                            systemJv.ContactName = jv.ContactName == null ? string.Empty : jv.ContactName.Trim();

                            // A contact id of 0 is stored as null rather than as a zero id.
                            if (systemJv.ContactId == 0)
                                systemJv.ContactId = null;

                            // The entry becomes approved only when the incoming one is approved;
                            // otherwise the stored status is kept.
                            if (jv.Status == JournalEntryStatus.APPROVED)
                            {
                                systemJv.ApprovedBy = _currentProfile.User.Id;
                                systemJv.ApprovedOn = DateTime.Now;
                                systemJv.Status = JournalEntryStatus.APPROVED;
                            }

                            systemJv.RuleCompileStatus = RuleCompileStatus.UPDATE_TO_MONGO_LOCKED;
                            // The return value of Save is added to count, which is kept for the
                            // whole loop and not reset per entry.
                            count += _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, systemJv);
                            _journalEntryHandler.Detached(systemJv);
                            systemJv.Contact = null;

                            // Because count is kept across the loop, this block also runs when an
                            // earlier entry has already added to count.
                            if (count > 0)
                            {
                                List<long> ids = jv.BookOfAccounts.Select(a => a.ChartOfAccountId).ToList();
                                // Only charts that are not deleted and belong to the current
                                // company are loaded. A row whose chart is missing from this
                                // dictionary makes the indexer below throw KeyNotFoundException.
                                Dictionary<long, ChartOfAccount> dictChartOfAccount = _chartOfAccountHandler.FindList(b => !b.IsDelete && ids.Contains(b.Id) && b.CompanyId == _currentProfile.Company.Id).ToDictionary(a => a.Id, a => a);
                                int i = 0;
                                // Rows are walked in their current RowNumber order and renumbered
                                // from 0 with no gaps. For example, rows numbered 3, 5 and 9
                                // become 0, 1 and 2.
                                foreach (var bookOfAccount in jv.BookOfAccounts.OrderBy(b => b.RowNumber))
                                {
                                    _bookOfAccountLogic.SetDebitCredit(dictChartOfAccount[bookOfAccount.ChartOfAccountId], bookOfAccount);
                                    bookOfAccount.CompanyId = _currentProfile.Company.Id;
                                    bookOfAccount.CreatedOn = updateDate;
                                    // The row status is cast from the journal entry status by its
                                    // numeric value.
                                    bookOfAccount.BookOfAccountStatus = (BookOfAccountStatus)jv.Status;
                                    // Draft rows get no posted or approved date. Other rows are
                                    // posted on the document day. They count as approved at the
                                    // update time if the day changed, or else at the stored
                                    // entry's CreatedOn.
                                    bookOfAccount.PostedDate = (bookOfAccount.BookOfAccountStatus == BookOfAccountStatus.DRAFT) ? null : (DateTime?)jv.DocumentDate.Date;
                                    bookOfAccount.ApprovedOn = (bookOfAccount.BookOfAccountStatus == BookOfAccountStatus.DRAFT) ? null : (DateTime?)(isDifferentDate ? updateDate : systemJv.CreatedOn);
                                    bookOfAccount.JournalEntryId = systemJv.Id;
                                    bookOfAccount.JournalEntry = systemJv;
                                    bookOfAccount.ChartOfAccount = dictChartOfAccount[bookOfAccount.ChartOfAccountId];
                                    bookOfAccount.JournalEntry.Contact = null;
                                    bookOfAccount.RowNumber = i++;
                                    bookOfAccount.BookOfAccountIndex = CreateBookOfAccountIndex(systemJv, bookOfAccount);
                                }
                                // Hands the whole rebuilt row set for this entry id to the Mongo
                                // handler, after the header save above and before the unlock save
                                // below.
                                _bookOfAccountMongoHandler.UpdateBookOfAccount(_currentProfile.Company.Id, systemJv.Id, jv.BookOfAccounts.ToArray());

                                systemJv.RuleCompileStatus = RuleCompileStatus.UPDATE_TO_MONGO_UNLOCKED;
                                _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, systemJv);
                                _journalEntryHandler.Detached(systemJv);
                            }
                        }
                        //ถ้าพบเอกสารเดียวกัน แต่สถานะเอกสารอยู่ยกเลิกลบให้สถานะเอกสารสามารถใช้งานได้ 
                        //แล้วอัพเดตค่าใหม่
                        else
                        {
                            // Revival: the blocked entry is set back to APPROVED with an empty
                            // note, and its existing Mongo rows are reused rather than rebuilt
                            // from the incoming entry.
                            systemJv.Status = JournalEntryStatus.APPROVED;
                            systemJv.Note = string.Empty;
                            systemJv.RuleCompileStatus = RuleCompileStatus.UPDATE_TO_MONGO_LOCKED;
                            _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, systemJv);

                            List<BookOfAccount> bookOfAccounts = _bookOfAccountMongoHandler.FindBookOfAccount(_currentProfile.Company.Id, systemJv.Id);
                            bookOfAccounts.ToList().ForEach(b =>
                            {
                                // Removes the void text (Thai resource for Description, English
                                // for DescriptionForeign) and trims trailing spaces.
                                // DescriptionForeign is skipped when null.
                                b.Description = b.Description.Replace(LblGeneralLedger.ResourceManager.TranslateResource("VoidDescription", CultureType.TN), string.Empty).TrimEnd();
                                if (b.DescriptionForeign != null)
                                {
                                    b.DescriptionForeign = b.DescriptionForeign.Replace(LblGeneralLedger.ResourceManager.TranslateResource("VoidDescription", CultureType.EN), string.Empty).TrimEnd();
                                }
                            });
                            _bookOfAccountMongoHandler.ResetStatus(systemJv, bookOfAccounts, BookOfAccountStatus.APPROVED);

                            systemJv.RuleCompileStatus = RuleCompileStatus.UPDATE_TO_MONGO_UNLOCKED;
                            _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, systemJv);

                            // This search has no document type or month filter, so it takes in
                            // blocked entries for the same reference in any month.
                            var SigleSystemJVs = _journalEntryHandler.FindList(j =>
                                            j.Status == JournalEntryStatus.NO_PERMISSION
                                            && j.ReferenceId == jv.ReferenceId
                                            && j.ReferenceDocumentType == jv.ReferenceDocumentType
                                            && j.IsSystemDocument);
                            foreach (var sv in SigleSystemJVs)
                            {
                                // Only blocked entries whose serial contains the revived entry's
                                // serial are marked DELETE and have their rows voided. In this
                                // branch, count grows only from these saves.
                                if (sv.DocumentSerial.Contains(systemJv.DocumentSerial))
                                {
                                    sv.Status = JournalEntryStatus.DELETE;
                                    sv.RuleCompileStatus = RuleCompileStatus.UPDATE_TO_MONGO_LOCKED;
                                    count += _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, sv);
                                    _journalEntryHandler.Detached(sv);

                                    _bookOfAccountMongoHandler.VoidBookOfAccount(_currentProfile.Company.Id, sv.Id);

                                    sv.RuleCompileStatus = RuleCompileStatus.UPDATE_TO_MONGO_UNLOCKED;
                                    _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, sv);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Debit and Credit didn't balance");
            }

            return new Tuple<bool, IList<JournalEntry>>(count == JournalEntries.Count, JournalEntries);
        }

        /// <summary>
        /// For each source document id, every system entry that is not yet DELETE is marked DELETE,
        /// whatever its month or journal document type. Entries that were live have their Mongo
        /// rows voided. Entries that were NO_PERMISSION have their rows deleted and are the only
        /// ones added to the returned list. The flag compares the summed Save results with the
        /// number of ids. For example, one id with two entries that each save 1 gives count 2
        /// against length 1, so the flag is false.
        /// </summary>
        public Tuple<bool, IList<JournalEntry>> DeleteSystemJournalEntry(DocumentTypes documentType, params long[] documentIds)
        {
            int count = 0;
            IList<JournalEntry> systemJVs = new List<JournalEntry>();
            foreach (var documentId in documentIds)
            {
                var systemJv = _journalEntryHandler.FindList(j =>
                                                                 j.Status != JournalEntryStatus.DELETE
                                                                 && j.ReferenceId == documentId
                                                                 && j.ReferenceDocumentType == documentType
                                                                 && j.IsSystemDocument);
                if (systemJv != null)
                {
                    foreach (var jv in systemJv)
                    {
                        jv.RuleCompileStatus = RuleCompileStatus.UPDATE_TO_MONGO_LOCKED;
                        if (jv.Status != JournalEntryStatus.NO_PERMISSION)
                        {
                            jv.Status = JournalEntryStatus.DELETE;
                            // The status is saved before the serial call, so the DELETE is written
                            // first.
                            var SaveStatus = _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, jv);
                            _journalEntryHandler.Detached(jv);

                            count += SaveStatus;


                            if (SaveStatus > 0)
                            {
                                // Runs only when the save wrote something. RunningNumberType.Value
                                // throws InvalidOperationException if the entry has no running
                                // number type.
                                _currentProfile.Company.GetRecentDocumentSerialTicket(
                                    (InvoicingEntities)_journalEntryHandler.Context(),
                                    jv.DocumentType,
                                    jv.RunningNumberType.Value,
                                    jv.DocumentDate,
                                    jv.DocumentSerialNoPrefix);
                            }
                            // Rows are voided even when the save above returned 0.
                            _bookOfAccountMongoHandler.VoidBookOfAccount(_currentProfile.Company.Id, jv.Id);
                        }
                        else
                        {
                            jv.Status = JournalEntryStatus.DELETE;

                            var SaveStatus = _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, jv);
                            _journalEntryHandler.Detached(jv);

                            // For a blocked entry, the serial call and the row deletion both run
                            // only when the save wrote something.
                            if (SaveStatus > 0)
                            {
                                _currentProfile.Company.GetRecentDocumentSerialTicket(
                                    (InvoicingEntities)_journalEntryHandler.Context(),
                                    jv.DocumentType,
                                    jv.RunningNumberType.Value,
                                    jv.DocumentDate,
                                    jv.DocumentSerialNoPrefix);

                                _bookOfAccountMongoHandler.DeleteBookOfAccount(_currentProfile.Company.Id, jv.Id);
                            }

                            count += SaveStatus;
                            systemJVs.Add(jv);
                        }
                        // The unlock save runs for every entry on both branches, after its Mongo
                        // step.
                        jv.RuleCompileStatus = RuleCompileStatus.UPDATE_TO_MONGO_UNLOCKED;
                        _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, jv);
                        _journalEntryHandler.Detached(jv);
                    }
                }
            }

            return new Tuple<bool, IList<JournalEntry>>(count == documentIds.Length, systemJVs);
        }

        /// <summary>
        /// Follows the same steps as DeleteSystemJournalEntry, but also matches JVdocumentType
        /// against the journal document type. Entries of other journal types for the same source
        /// document are left untouched.
        /// </summary>
        public Tuple<bool, IList<JournalEntry>> DeletePayment(DocumentTypes JVdocumentType, DocumentTypes documentType, params long[] documentIds)
        {
            int count = 0;
            IList<JournalEntry> systemJVs = new List<JournalEntry>();
            foreach (var documentId in documentIds)
            {
                var systemJv = _journalEntryHandler.FindList(j =>
                                                                 j.Status != JournalEntryStatus.DELETE
                                                                 && j.DocumentType == JVdocumentType
                                                                 && j.ReferenceId == documentId
                                                                 && j.ReferenceDocumentType == documentType
                                                                 && j.IsSystemDocument);
                if (systemJv != null)
                {
                    foreach (var jv in systemJv)
                    {
                        // As in DeleteSystemJournalEntry, entries that were live have their Mongo
                        // rows voided, and entries that were NO_PERMISSION have them deleted.
                        jv.RuleCompileStatus = RuleCompileStatus.UPDATE_TO_MONGO_LOCKED;
                        if (jv.Status != JournalEntryStatus.NO_PERMISSION)
                        {
                            jv.Status = JournalEntryStatus.DELETE;
                            var SaveStatus = _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, jv);
                            _journalEntryHandler.Detached(jv);

                            count += SaveStatus;

                            if (SaveStatus > 0)
                            {
                                _currentProfile.Company.GetRecentDocumentSerialTicket(
                                    (InvoicingEntities)_journalEntryHandler.Context(),
                                    jv.DocumentType,
                                    jv.RunningNumberType.Value,
                                    jv.DocumentDate,
                                    jv.DocumentSerialNoPrefix);
                            }
                            // Rows are voided even when the save above returned 0.
                            _bookOfAccountMongoHandler.VoidBookOfAccount(_currentProfile.Company.Id, jv.Id);
                        }
                        else
                        {
                            jv.Status = JournalEntryStatus.DELETE;
                            var SaveStatus = _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, jv);
                            _journalEntryHandler.Detached(jv);

                            // For a blocked entry, the serial call and the row deletion both run
                            // only when the save wrote something.
                            if (SaveStatus > 0)
                            {
                                _currentProfile.Company.GetRecentDocumentSerialTicket(
                                    (InvoicingEntities)_journalEntryHandler.Context(),
                                    jv.DocumentType,
                                    jv.RunningNumberType.Value,
                                    jv.DocumentDate,
                                    jv.DocumentSerialNoPrefix);

                                _bookOfAccountMongoHandler.DeleteBookOfAccount(_currentProfile.Company.Id, jv.Id);
                            }
                            count += SaveStatus;
                            systemJVs.Add(jv);
                        }
                        // The unlock save runs for every entry on both branches, after its Mongo
                        // step.
                        jv.RuleCompileStatus = RuleCompileStatus.UPDATE_TO_MONGO_UNLOCKED;
                        _journalEntryHandler.Save(CreateUpdateMode.FullUpdate, jv);
                        _journalEntryHandler.Detached(jv);
                    }
                }
            }
            // The flag is true only when the summed Save results equal the number of ids. The list
            // holds only the entries that were NO_PERMISSION before this call.
            return new Tuple<bool, IList<JournalEntry>>(count == documentIds.Length, systemJVs);
        }
    }
}
