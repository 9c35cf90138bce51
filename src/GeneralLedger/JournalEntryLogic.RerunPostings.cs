/*
 * Re-posts the journal entries tied to one source document (ReferenceId plus
 * ReferenceDocumentType) for the current company. It reuses an existing entry where its document
 * type matches and creates a new one otherwise. Each reuse rewrites the entry header, saves it
 * with RuleCompileStatus Processing, replaces its book-of-account lines through the Mongo handler,
 * then saves it again as Available. Entries left over after the reused or created one go to
 * ReRunVoid, and ReRunDelete runs last for the reference. RerunPaidJournalEntry chains the other
 * two with isPaid set to true, which holds back their voiding and deleting so it can do both once
 * at the end.
 */
using Dallanix.Data;
using Dallanix.Logic.Helpers;
using Dallanix.Data.Handlers;
using Dallanix.CurrentProfile;
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data.Interfaces;
using Dallanix.WebSocket;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Dallanix.Logic.GeneralLedger.Interfaces;
using System.Transactions;

namespace Dallanix.Logic.GeneralLedger
{

    public partial class JournalEntryLogic : IJournalLogic
    {
        /// <summary>
        /// Returns the id of the reused or newly created awaiting entry. Only the oldest candidate
        /// (lowest Id) can be reused, and it is reused whenever its DocumentType equals _jv's,
        /// whether it is in Save or VoidedEditing status. _jv.ReferenceDocumentType must have a
        /// value when isPaid is false, because ReRunDelete reads .Value.
        /// </summary>
        public long RerunAwaitJournalEntry(long documentId, JournalEntry _jv, bool isPaid = false)
        {
            long resultId = 0;
            // Candidates are entries of the current company still in Save or VoidedEditing for
            // this reference, ordered by Id so that index 0 is the oldest.
            var tempJvs = _journalEntryHandler.FindList(j => j.CompanyId == _currentProfile.Company.Id
                                                    && (j.Status == JournalEntryStatus.Save || j.Status == JournalEntryStatus.VoidedEditing)
                                                    && j.ReferenceId == documentId
                                                    && j.ReferenceDocumentType == _jv.ReferenceDocumentType)
                                        .OrderBy(j => j.Id).ToList();
            if (tempJvs != null && tempJvs.Count > 0)
            {
                // Only the pass with index 0 does any work. With isPaid the loop stops after it;
                // otherwise later passes have no effect. The count is re-read on each pass, so
                // removing the reused entry below shortens the loop.
                for (var index = 0; index < (isPaid ? 1 : tempJvs.Count); index++)
                {
                    var jv = tempJvs[index];

                    // Example: for candidates 40 and 41 where 40 has _jv's DocumentType, 40 is
                    // rewritten and returned, and 41 stays in tempJvs for voiding. If 40 has
                    // another DocumentType, a new entry is created instead, and both 40 and 41
                    // stay for voiding.
                    if (index == 0 && jv.DocumentType == _jv.DocumentType)
                    {
                        jv.Description = _jv.Description;
                        jv.DescriptionForeign = _jv.DescriptionForeign;
                        jv.IsSystemDocument = true;
                        jv.Reference = _jv.Reference;
                        jv.DocumentDate = _jv.DocumentDate;
                        jv.Status = JournalEntryStatus.Save;
                        jv.ContactId = _jv.ContactId;
                        jv.ContactName = _jv.ContactName;
                        jv.TemplateType = JournalEntryTemplateType.BackEndLogic;
                        // Processing marks the entry while its lines are being replaced. It is set
                        // back to Available only after the Mongo update, so an exception in
                        // between leaves the saved entry marked Processing.
                        jv.RuleCompileStatus = RuleCompileStatus.Processing;
                        _journalEntryHandler.Save(CreateUpdateMode.Full, jv);
                        // The same object is still changed and saved again below after being
                        // detached.
                        _journalEntryHandler.Detached(jv);

                        var ids = _jv.BookOfAccounts.Select(a => a.ChartOfAccountId).ToList();
                        // Only accounts that are not deleted and that belong to the entry's
                        // company are loaded. A line whose ChartOfAccountId is missing from this
                        // dictionary makes the indexer below throw KeyNotFoundException before any
                        // line reaches Mongo.
                        var dicCOA = _chartOfAccountHandler.FindList(b => !b.IsDelete && ids.Contains(b.Id) && b.CompanyId == jv.CompanyId).ToDictionary(a => a.Id, a => a);

                        var rowJvNo = 0;
                        // One timestamp is shared by every line of this rerun.
                        var createdOn = DateTime.Now;

                        // Lines are handled in their incoming RowNumber order and renumbered from
                        // zero, so RowNumbers 3, 7 and 10 become 0, 1 and 2 with their order kept.
                        foreach (var item in _jv.BookOfAccounts.OrderBy(b => b.RowNumber))
                        {
                            _bookOfAccountLogic.SetDebitCredit(dicCOA[item.ChartOfAccountId], item);
                            item.CompanyId = jv.CompanyId;
                            item.CreatedOn = createdOn;
                            // The cast keeps the underlying value of jv.Status, which is Save at
                            // this point.
                            item.BookOfAccountStatus = (BookOfAccountStatus)jv.Status;
                            item.PostedDate = jv.DocumentDate.Date;
                            // ApprovedOn takes the entry's own CreatedOn, while PostedDate takes
                            // the date part of the new DocumentDate.
                            item.ApprovedOn = jv.CreatedOn;
                            item.JournalEntryId = jv.Id;
                            // Every line points at the same jv object, so clearing Contact through
                            // any line clears jv.Contact itself.
                            item.JournalEntry = jv;
                            item.ChartOfAccount = dicCOA[item.ChartOfAccountId];
                            item.JournalEntry.Contact = null; //For remove contact data in mongodb;
                            item.RowNumber = rowJvNo++;
                            // The index is built after the header fields and the new RowNumber are
                            // set on the line.
                            item.BookOfAccountIndex = CreateBookOfAccountIndex(jv, item);
                        }
                        // The lines of _jv, now stamped with this entry's id, are sent as the set
                        // for jv.Id in the current company.
                        _bookOfAccountMongoHandler.UpdateBookOfAccount(_currentProfile.Company.Id, jv.Id, _jv.BookOfAccounts.ToArray());

                        jv.RuleCompileStatus = RuleCompileStatus.Available;
                        _journalEntryHandler.Save(CreateUpdateMode.Full, jv);
                        _journalEntryHandler.Detached(jv);

                        resultId = jv.Id;
                        // After the reused entry is removed, tempJvs holds only the entries to be
                        // voided afterwards.
                        tempJvs = tempJvs.Where(j => j.Id != resultId).ToList(); // rerun remain in jvs except first jv
                    }
                    else if (index == 0)
                    {
                        // The first candidate is not reused here. It stays in tempJvs and is
                        // voided below unless isPaid is set.
                        var result = CreateJournalEntry(new List<JournalEntry>() { _jv });
                        resultId = result.Item2.First().Id;
                    }
                }

                // With isPaid the leftovers are kept; RerunPaidJournalEntry queries them again and
                // voids them itself.
                if (tempJvs != null && tempJvs.Count > 0 && !isPaid)
                {
                    ReRunVoid(tempJvs.ToArray());
                }
            }
            else
            {
                // With no candidates, a fresh entry is created and the id of the first entry in
                // Item2 of the result is returned.
                var result = CreateJournalEntry(new List<JournalEntry>() { _jv });
                resultId = result.Item2.First().Id;
            }

            if (!isPaid)
            {
                // ReRunDelete runs after voiding, and only when this call is not part of a paid
                // rerun.
                ReRunDelete(documentId, _jv.ReferenceDocumentType.Value);
            }

            return resultId;
        }

        /// <summary>
        /// Reuses the newest supplier-invoice entry for the reference rather than the oldest, and
        /// returns its id or the id of a new entry. jvAwaitId keeps the entry returned by
        /// RerunAwaitJournalEntry out of the candidates.
        /// </summary>
        public long RerunSupplierInvoiceJournalEntry(long documentId, long jvAwaitId, JournalEntry jvSupplierInvoice, bool isPaid = false)
        {
            long resultId = 0;
            // Unlike the awaiting query, this one only accepts entries whose DocumentType is
            // SupplierInvoice.
            var tempJvs = _journalEntryHandler.FindList(j => j.CompanyId == _currentProfile.Company.Id
                                                    && (j.Status == JournalEntryStatus.Save || j.Status == JournalEntryStatus.VoidedEditing)
                                                    && j.ReferenceId == documentId
                                                    && j.ReferenceDocumentType == jvSupplierInvoice.ReferenceDocumentType
                                                    && j.DocumentType == DocumentTypes.SupplierInvoice)
                                        .OrderBy(j => j.Id).ToList();

            tempJvs = tempJvs.Where(j => j.Id != jvAwaitId).OrderBy(j => j.Id).ToList();
            if (tempJvs != null && tempJvs.Count > 0)
            {
                JournalEntry lastJV = tempJvs.Last();
                // An entry in VoidedEditing is never reused here. Example: candidates 51 (Save)
                // and 52 (VoidedEditing) lead to a new entry, and both 51 and 52 are voided when
                // isPaid is false.
                if (lastJV.Status != JournalEntryStatus.VoidedEditing
                    && lastJV.DocumentType == jvSupplierInvoice.DocumentType)
                {
                    lastJV.Description = jvSupplierInvoice.Description;
                    lastJV.DescriptionForeign = jvSupplierInvoice.DescriptionForeign;
                    lastJV.IsSystemDocument = true;
                    lastJV.Reference = jvSupplierInvoice.Reference;
                    lastJV.DocumentDate = jvSupplierInvoice.DocumentDate;
                    lastJV.Status = JournalEntryStatus.Save;
                    lastJV.ContactId = jvSupplierInvoice.ContactId;
                    lastJV.ContactName = jvSupplierInvoice.ContactName;
                    lastJV.TemplateType = JournalEntryTemplateType.BackEndLogic;
                    lastJV.RuleCompileStatus = RuleCompileStatus.Processing;
                    _journalEntryHandler.Save(CreateUpdateMode.Full, lastJV);
                    // Detaches lastJV, as the awaiting flow does. It is detached again after the
                    // second save.
                    _journalEntryHandler.Detached(lastJV);

                    var ids = jvSupplierInvoice.BookOfAccounts.Select(a => a.ChartOfAccountId).ToList();
                    var dicCOA = _chartOfAccountHandler.FindList(b => !b.IsDelete && ids.Contains(b.Id) && b.CompanyId == lastJV.CompanyId).ToDictionary(a => a.Id, a => a);

                    var rowJvNo = 0;
                    var createdOn = DateTime.Now;

                    // Line handling matches the awaiting flow: one shared timestamp, a status cast
                    // from Save, renumbering from zero and an index built for each line.
                    foreach (var item in jvSupplierInvoice.BookOfAccounts.OrderBy(b => b.RowNumber))
                    {
                        _bookOfAccountLogic.SetDebitCredit(dicCOA[item.ChartOfAccountId], item);
                        item.CompanyId = lastJV.CompanyId;
                        item.CreatedOn = createdOn;
                        item.BookOfAccountStatus = (BookOfAccountStatus)lastJV.Status;
                        item.PostedDate = lastJV.DocumentDate.Date;
                        item.ApprovedOn = lastJV.CreatedOn;
                        item.JournalEntryId = lastJV.Id;
                        item.JournalEntry = lastJV;
                        item.ChartOfAccount = dicCOA[item.ChartOfAccountId];
                        item.JournalEntry.Contact = null; //For remove contact data in mongodb;
                        item.RowNumber = rowJvNo++;
                        item.BookOfAccountIndex = CreateBookOfAccountIndex(lastJV, item);
                    }
                    // The Mongo lines for lastJV.Id are replaced before the entry is marked
                    // Available.
                    _bookOfAccountMongoHandler.UpdateBookOfAccount(_currentProfile.Company.Id, lastJV.Id, jvSupplierInvoice.BookOfAccounts.ToArray());

                    lastJV.RuleCompileStatus = RuleCompileStatus.Available;
                    _journalEntryHandler.Save(CreateUpdateMode.Full, lastJV);
                    _journalEntryHandler.Detached(lastJV);

                    resultId = lastJV.Id;
                    // The reused entry is kept out of voiding, and every other supplier-invoice
                    // candidate is voided below unless isPaid is set.
                    tempJvs = tempJvs.Where(j => j.Id != lastJV.Id).ToList();
                }
                else
                {
                    // A lastJV that cannot be reused stays in tempJvs and is voided with the rest.
                    resultId = CreateJournalEntry(new List<JournalEntry>() { jvSupplierInvoice }).Item2.First().Id;
                }

                if (tempJvs != null && tempJvs.Count > 0 && !isPaid)
                {
                    ReRunVoid(tempJvs.ToArray());
                }
            }
            else
            {
                resultId = CreateJournalEntry(new List<JournalEntry>() { jvSupplierInvoice }).Item2.First().Id;
            }

            if (!isPaid)
            {
                // .Value throws InvalidOperationException if ReferenceDocumentType is null.
                ReRunDelete(documentId, jvSupplierInvoice.ReferenceDocumentType.Value);
            }

            return resultId;
        }

        /// <summary>
        /// Reruns the awaiting entry, and the supplier-invoice entry when jvSupplierInvoice is
        /// given, both with isPaid true. It then re-posts the paid entry and does the voiding and
        /// deleting once for all of them. It returns true on every path that does not throw.
        /// </summary>
        public bool RerunPaidJournalEntry(long documentId, JournalEntry jvAwait, JournalEntry jvPaid, JournalEntry jvSupplierInvoice = null)
        {
            var jvIdAwait = RerunAwaitJournalEntry(documentId, jvAwait, true);
            long jvIdSupplierInvoice = 0;
            if (jvSupplierInvoice != null)
            {
                // The awaiting entry's id is passed so the supplier-invoice rerun cannot reuse
                // that entry.
                jvIdSupplierInvoice = RerunSupplierInvoiceJournalEntry(documentId, jvIdAwait, jvSupplierInvoice, true);
            }

            // This query has no DocumentType filter, so it also returns entries left over from the
            // two reruns above, which were not voided because isPaid was true.
            var tempJvs = _journalEntryHandler.FindList(j => j.CompanyId == _currentProfile.Company.Id
                                                    && (j.Status == JournalEntryStatus.Save || j.Status == JournalEntryStatus.VoidedEditing)
                                                    && j.ReferenceId == documentId
                                                    && j.ReferenceDocumentType == jvAwait.ReferenceDocumentType)
                                     .OrderBy(j => j.Id).ToList();
            tempJvs = tempJvs.Where(j => j.Id != jvIdAwait).ToList();

            // Zero means no supplier invoice was handled, so no id is excluded for it.
            if (jvIdSupplierInvoice != 0)
            {
                tempJvs = tempJvs.Where(j => j.Id != jvIdSupplierInvoice).ToList();
            }

            // Example: with entries 10, 11 and 12, where 10 was reused as the awaiting entry and
            // 11 as the supplier invoice, [12] remains. If 12 is in Save with jvPaid's
            // DocumentType it is rewritten; otherwise a new paid entry is created and 12 is
            // voided.
            if (tempJvs != null && tempJvs.Count > 0)
            {
                JournalEntry lastJV = tempJvs.Last();
                if (lastJV.Status != JournalEntryStatus.VoidedEditing
                    && lastJV.DocumentType == jvPaid.DocumentType)
                {
                    lastJV.Description = jvPaid.Description;
                    lastJV.DescriptionForeign = jvPaid.DescriptionForeign;
                    lastJV.IsSystemDocument = true;
                    lastJV.Reference = jvPaid.Reference;
                    lastJV.DocumentDate = jvPaid.DocumentDate;
                    lastJV.Status = JournalEntryStatus.Save;
                    lastJV.ContactId = jvPaid.ContactId;
                    lastJV.ContactName = jvPaid.ContactName;
                    lastJV.TemplateType = JournalEntryTemplateType.BackEndLogic;
                    lastJV.RuleCompileStatus = RuleCompileStatus.Processing;
                    _journalEntryHandler.Save(CreateUpdateMode.Full, lastJV);
                    // Detaches lastJV. It is detached again after the second save.
                    _journalEntryHandler.Detached(lastJV);

                    var ids = jvPaid.BookOfAccounts.Select(a => a.ChartOfAccountId).ToList();
                    var dicCOA = _chartOfAccountHandler.FindList(b => !b.IsDelete && ids.Contains(b.Id) && b.CompanyId == lastJV.CompanyId).ToDictionary(a => a.Id, a => a);

                    var rowJvNo = 0;
                    var createdOn = DateTime.Now;

                    foreach (var item in jvPaid.BookOfAccounts.OrderBy(b => b.RowNumber))
                    {
                        _bookOfAccountLogic.SetDebitCredit(dicCOA[item.ChartOfAccountId], item);
                        item.CompanyId = lastJV.CompanyId;
                        item.CreatedOn = createdOn;
                        item.BookOfAccountStatus = (BookOfAccountStatus)lastJV.Status;
                        item.PostedDate = lastJV.DocumentDate.Date;
                        item.ApprovedOn = lastJV.CreatedOn;
                        item.JournalEntryId = lastJV.Id;
                        item.JournalEntry = lastJV;
                        item.ChartOfAccount = dicCOA[item.ChartOfAccountId];
                        item.JournalEntry.Contact = null; //For remove contact data in mongodb;
                        item.RowNumber = rowJvNo++;
                        item.BookOfAccountIndex = CreateBookOfAccountIndex(lastJV, item);
                    }
                    // The lines are rebuilt from jvPaid in the same way as in the other two reruns
                    // before this Mongo write.
                    _bookOfAccountMongoHandler.UpdateBookOfAccount(_currentProfile.Company.Id, lastJV.Id, jvPaid.BookOfAccounts.ToArray());

                    lastJV.RuleCompileStatus = RuleCompileStatus.Available;
                    _journalEntryHandler.Save(CreateUpdateMode.Full, lastJV);
                    _journalEntryHandler.Detached(lastJV);

                    tempJvs = tempJvs.Where(j => j.Id != lastJV.Id).ToList();
                }
                else
                {
                    // The new paid entry's id is not used, since the method returns only true.
                    CreateJournalEntry(new List<JournalEntry>() { jvPaid });
                }

                // There is no isPaid guard here, so leftovers from all three reruns are voided
                // now.
                if (tempJvs != null && tempJvs.Count > 0)
                {
                    ReRunVoid(tempJvs.ToArray());
                }
            }
            else
            {
                CreateJournalEntry(new List<JournalEntry>() { jvPaid });
            }

            // Runs on every path, once for the whole paid rerun, after any voiding.
            ReRunDelete(documentId, jvPaid.ReferenceDocumentType.Value);

            return true;
        }
    }
}
