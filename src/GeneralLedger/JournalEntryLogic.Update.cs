/*
 * Updates existing journal entries and rewrites their ledger lines. Both public methods first call
 * ValidateDebiCredit on the whole batch and throw "Debit and Credit didn't balance" when it fails,
 * then work entry by entry. An entry being edited is saved with RuleCompileStatus Compiling and
 * detached. Its lines are then rebuilt from the input's BookOfAccounts through the Mongo handler,
 * and it is saved again as Compiled. UpdateJournalEntry finds a user entry by Id and can promote
 * it from Pending to ApprovePost. UpdateSystemJournalEntry finds a system entry by document type
 * and reference instead, creates one when none exists, or revives a None-status entry and voids
 * matching entries. Both return the input list together with whether the summed save results equal
 * the number of inputs.
 */
using Core.Extensions;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Resources;
using Dallanix.Elasticsearch;
using Dallanix.Logic.GeneralLedger.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public partial class JournalEntryLogic : IJournalLogic
    {
        /// <summary>
        /// Edits entries found by Id that are Active or Pending in the current company. Ids that
        /// match nothing are skipped without an exception, so they only show up through the
        /// returned flag.
        /// </summary>
        public Tuple<bool, IList<JournalEntry>> UpdateJournalEntry(IList<JournalEntry> JournalEntries)
        {
            // Holds the sum of Save results for the whole batch and is never reset per entry, so
            // later checks of count > 0 also see earlier entries' saves.
            int count = 0;
            IList<Contact> contacts = CreateInlineContact(JournalEntries, JournalEntries.Select((JournalEntry s) => s.DocumentType).FirstOrDefault<DocumentTypes>());
            if (this.ValidateDebiCredit(JournalEntries))
            {
                foreach (JournalEntry jv in JournalEntries)
                {
                    // Taken once per entry, so all ledger lines of one entry share the same
                    // CreatedOn and ApprovedOn.
                    DateTime now = DateTime.Now;
                    // Drops the time part before the date is copied to the entry and used for the
                    // serial and PostedDate.
                    jv.DocumentDate = jv.DocumentDate.Date;
                    // Only pending and active entries of the current company are updated. Ids that
                    // are not found are skipped and lower the success count.
                    JournalEntry entry = this._journalEntryHandler.Find((JournalEntry j) => j.Id == jv.Id && (j.Status == JournalEntryStatus.Active || j.Status == JournalEntryStatus.Pending) && j.CompanyId == this._currentProfile.Company.Id, new Expression<Func<JournalEntry, object>>[0]);
                    if (entry != null)
                    {
                        entry.Description = jv.Description;
                        // For a system document whose input has a non-empty DescriptionForeign,
                        // the stored value is left as it was. In every other case it is
                        // overwritten with the local Description, never with
                        // jv.DescriptionForeign.
                        if (string.IsNullOrEmpty(jv.DescriptionForeign) || !entry.IsSystemDocument)
                        {
                            entry.DescriptionForeign = jv.Description;
                        }
                        entry.Remarks = jv.Remarks;
                        entry.Note = jv.Note;
                        entry.Reference = jv.Reference;
                        entry.ReferenceId = jv.ReferenceId;
                        entry.ReferenceDocumentType = jv.ReferenceDocumentType;
                        entry.DocumentDate = jv.DocumentDate;
                        entry.ModifiedBy = this._currentProfile.User.Id;
                        entry.ModifiedOn = DateTime.Now;
                        entry.ContactId = jv.ContactId;
                        // Compiling is stored by the first save and switched to Compiled only
                        // after the ledger lines are rewritten, so an exception in between leaves
                        // the entry stored as Compiling.
                        entry.RuleCompileStatus = RuleCompileStatus.Compiling;
                        entry.ContactName = ((jv.ContactName != null) ? jv.ContactName.Trim() : string.Empty);
                        long? contactId;
                        long? emptyId;
                        if (!string.IsNullOrEmpty(jv.ContactName))
                        {
                            contactId = jv.ContactId;
                            emptyId = 0L;
                            // The lifted comparison is true only when ContactId holds the value 0;
                            // null fails it. A named contact with Id 0 is resolved by matching its
                            // trimmed name to NameLocal, and First throws
                            // InvalidOperationException when no contact matches.
                            if (contactId.GetValueOrDefault() == emptyId.GetValueOrDefault() & contactId != null == (emptyId != null))
                            {
                                entry.ContactId = new long?(contacts.Where((Contact c) => c.NameLocal == jv.ContactName.Trim()).First<Contact>().Id);
                            }
                        }
                        contactId = entry.ContactId;
                        emptyId = 0L;
                        // A ContactId still 0 is stored as null; a null stays null.
                        if (contactId.GetValueOrDefault() == emptyId.GetValueOrDefault() & contactId != null == (emptyId != null))
                        {
                            entry.ContactId = null;
                        }
                        // Only the Pending to ApprovePost transition changes the status here. Any
                        // other jv.Status leaves entry.Status unchanged, even though the lines
                        // below still take jv.Status.
                        if (jv.Status == JournalEntryStatus.ApprovePost && entry.Status == JournalEntryStatus.Pending)
                        {
                            // Approving a pending entry assigns a fresh document serial for the type
                            // and date, plus a new transaction number; an approved entry keeps its
                            // own. It also records the company's current running-number type.
                            entry.DocumentSerial = this.NewLastDocumentSerial(jv.DocumentType, new DateTime?(jv.DocumentDate));
                            entry.ApprovedBy = new long?(this._currentProfile.User.Id);
                            entry.ApprovedOn = new DateTime?(DateTime.Now);
                            entry.Status = JournalEntryStatus.ApprovePost;
                            entry.TransactionNo = new long?(this.NewTransactionNumber());
                            entry.RunningNumberType = new RunningNumberType?(this._currentProfile.Company.CompanyPreferences.GeneralLedgerRunningNumberType);
                        }
                        count += this._journalEntryHandler.Save(CreateUpdateMode.Update, new JournalEntry[]
                        {
                            entry
                        });
                        this._journalEntryHandler.Detached(new JournalEntry[]
                        {
                            entry
                        });
                        entry.Contact = null;
                        // Because count is cumulative, this is true for any entry after an earlier
                        // save succeeded, even if this entry's own save returned 0.
                        if (count > 0)
                        {
                            List<long> ids = jv.BookOfAccounts.Select((BookOfAccount a) => a.ChartOfAccountId).ToList<long>();
                            // Only non-deleted accounts of the current company are loaded. A line
                            // pointing to any other account makes charts[...] throw
                            // KeyNotFoundException inside the loop, before any stored line is
                            // deleted.
                            Dictionary<long, ChartOfAccount> charts = this._chartOfAccountHandler.FindList((ChartOfAccount b) => !b.IsDelete && ids.Contains(b.Id) && b.CompanyId == this._currentProfile.Company.Id, new Expression<Func<ChartOfAccount, object>>[0]).ToDictionary((ChartOfAccount a) => a.Id, (ChartOfAccount a) => a);
                            int rowNumber = 0;
                            // Lines are visited in their incoming RowNumber order and renumbered
                            // from 0 without gaps, e.g. rows 3, 7 and 9 become 0, 1 and 2.
                            foreach (BookOfAccount bookOfAccount in from b in jv.BookOfAccounts
                                                                    orderby b.RowNumber
                                                                    select b)
                            {
                                this._bookOfAccountLogic.SetDebitCredit(charts[bookOfAccount.ChartOfAccountId], bookOfAccount);
                                bookOfAccount.CompanyId = this._currentProfile.Company.Id;
                                // Same DescriptionForeign rule as for the entry, applied per line
                                // with the line's own texts.
                                if (string.IsNullOrEmpty(bookOfAccount.DescriptionForeign) || !entry.IsSystemDocument)
                                {
                                    bookOfAccount.DescriptionForeign = bookOfAccount.Description;
                                }
                                bookOfAccount.CreatedOn = now;
                                // The cast converts by numeric value, so each JournalEntryStatus
                                // maps to the BookOfAccountStatus with the same number.
                                bookOfAccount.BookOfAccountStatus = (BookOfAccountStatus)jv.Status;
                                // Pending lines get no PostedDate or ApprovedOn; any other status
                                // gets the date-only document date and this entry's timestamp.
                                bookOfAccount.PostedDate = ((bookOfAccount.BookOfAccountStatus == BookOfAccountStatus.Pending) ? null : new DateTime?(jv.DocumentDate.Date));
                                bookOfAccount.ApprovedOn = ((bookOfAccount.BookOfAccountStatus == BookOfAccountStatus.Pending) ? null : new DateTime?(now));
                                bookOfAccount.JournalEntryId = entry.Id;
                                bookOfAccount.JournalEntry = entry;
                                bookOfAccount.ChartOfAccount = charts[bookOfAccount.ChartOfAccountId];
                                // Clears Contact on the shared entry object, so entry.Contact
                                // stays null as set above.
                                bookOfAccount.JournalEntry.Contact = null;
                                bookOfAccount.RowNumber = rowNumber++;
                                // Built after all other fields, so CreateBookOfAccountIndex
                                // receives the line in its final state.
                                bookOfAccount.BookOfAccountIndex = this.CreateBookOfAccountIndex(entry, bookOfAccount);
                            }
                            // Ledger lines are rebuilt rather than patched. The old lines for this
                            // entry are deleted only once every new line has found its account, and
                            // the full set from jv is saved in their place.
                            this._bookOfAccountMongoHandler.DeleteBookOfAccount(this._currentProfile.Company.Id, new long[]
                            {
                                jv.Id
                            });
                            // Saves the same line objects from jv that the loop above filled in.
                            this._bookOfAccountMongoHandler.SaveBookOfAccount(jv.BookOfAccounts.ToArray<BookOfAccount>());
                            // Second save marks the entry Compiled once its lines have been
                            // written.
                            entry.RuleCompileStatus = RuleCompileStatus.Compiled;
                            this._journalEntryHandler.Save(CreateUpdateMode.Update, new JournalEntry[]
                            {
                                entry
                            });
                            this._journalEntryHandler.Detached(new JournalEntry[]
                            {
                                entry
                            });
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Debit and Credit didn't balance");
            }
            // True only when the summed save results equal the input count. For example, if one of
            // three Ids is not found and the other saves each return 1, then 2 ≠ 3 and the flag is
            // false.
            return new Tuple<bool, IList<JournalEntry>>(count == JournalEntries.Count, JournalEntries);
        }

        public Tuple<bool, IList<JournalEntry>> UpdateSystemJournalEntry(IList<JournalEntry> JournalEntries, bool IsPurchaseVATExtra = false)
        {
            int count = 0;
            if (this.ValidateDebiCredit(JournalEntries))
            {
                foreach (JournalEntry jv in JournalEntries)
                {
                    DateTime now = DateTime.Now;
                    jv.DocumentDate = jv.DocumentDate.Date;
                    JournalEntry entry;
                    JournalEntry pushing;
                    // Live entries are those neither None nor Void. For a PurchaseVATExtra entry
                    // referencing a PurchaseCreditNote or PurchaseWithholdingTax, with the flag
                    // false, the lowest Id is taken; otherwise the highest. E.g. matches 10, 14
                    // and 20 give 10 or 20.
                    if ((jv.ReferenceDocumentType == DocumentTypes.PurchaseCreditNote || jv.ReferenceDocumentType == DocumentTypes.PurchaseWithholdingTax) && jv.DocumentType == DocumentTypes.PurchaseVATExtra && !IsPurchaseVATExtra)
                    {
                        pushing = this._journalEntryHandler.FindList((JournalEntry j) => j.Status != JournalEntryStatus.None && j.Status != JournalEntryStatus.Void && j.DocumentType == jv.DocumentType && j.ReferenceId == jv.ReferenceId && j.ReferenceDocumentType == jv.ReferenceDocumentType && j.IsSystemDocument && j.CompanyId == this._currentProfile.Company.Id, new Expression<Func<JournalEntry, object>>[0]).OrderBy((JournalEntry a) => a.Id).FirstOrDefault<JournalEntry>();
                    }
                    else
                    {
                        pushing = this._journalEntryHandler.FindList((JournalEntry j) => j.Status != JournalEntryStatus.None && j.Status != JournalEntryStatus.Void && j.DocumentType == jv.DocumentType && j.ReferenceId == jv.ReferenceId && j.ReferenceDocumentType == jv.ReferenceDocumentType && j.IsSystemDocument && j.CompanyId == this._currentProfile.Company.Id, new Expression<Func<JournalEntry, object>>[0]).OrderByDescending((JournalEntry a) => a.Id).FirstOrDefault<JournalEntry>();
                    }
                    if (pushing != null)
                    {
                        entry = pushing;
                    }
                    else
                    {
                        // Only when no live entry exists is the lowest-Id None-status entry taken,
                        // which leads to the revival branch below.
                        entry = this._journalEntryHandler.FindList((JournalEntry j) => j.Status == JournalEntryStatus.None && j.DocumentType == jv.DocumentType && j.ReferenceId == jv.ReferenceId && j.ReferenceDocumentType == jv.ReferenceDocumentType && j.IsSystemDocument && j.CompanyId == this._currentProfile.Company.Id, new Expression<Func<JournalEntry, object>>[0]).OrderBy((JournalEntry a) => a.Id).FirstOrDefault<JournalEntry>();
                    }
                    if (entry == null)
                    {
                        // With no match at all, jv is created as a new entry, and count rises by
                        // one without checking any result.
                        this.CreateJournalEntry(new List<JournalEntry>
                        {
                            jv
                        });
                        count++;
                    }
                    else
                    {
                        bool voidbackdate = jv.DocumentDate.Date != entry.DocumentDate.Date;
                        if (entry.Status != JournalEntryStatus.None)
                        {
                            // Unlike UpdateJournalEntry, DescriptionForeign is copied straight
                            // from jv, Note is not copied, and no contact is looked up by name.
                            entry.Description = jv.Description;
                            entry.DescriptionForeign = jv.DescriptionForeign;
                            entry.Reference = jv.Reference;
                            entry.Remarks = jv.Remarks;
                            entry.ReferenceId = jv.ReferenceId;
                            entry.ReferenceDocumentType = jv.ReferenceDocumentType;
                            entry.DocumentDate = jv.DocumentDate;
                            entry.ModifiedBy = this._currentProfile.User.Id;
                            entry.ModifiedOn = DateTime.Now;
                            entry.ContactId = jv.ContactId;
                            entry.ContactName = ((jv.ContactName != null) ? jv.ContactName.Trim() : string.Empty);
                            long? contactId = entry.ContactId;
                            long emptyId = 0L;
                            // Same rule as before: a ContactId with value 0 becomes null.
                            if (contactId.GetValueOrDefault() == emptyId & contactId != null)
                            {
                                entry.ContactId = null;
                            }
                            // Approval here sets only approver, time and status. There is no new
                            // serial or transaction number, and it applies from any current
                            // status.
                            if (jv.Status == JournalEntryStatus.ApprovePost)
                            {
                                entry.ApprovedBy = new long?(this._currentProfile.User.Id);
                                entry.ApprovedOn = new DateTime?(DateTime.Now);
                                entry.Status = JournalEntryStatus.ApprovePost;
                            }
                            entry.RuleCompileStatus = RuleCompileStatus.Compiling;
                            count += this._journalEntryHandler.Save(CreateUpdateMode.Update, new JournalEntry[]
                            {
                                entry
                            });
                            this._journalEntryHandler.Detached(new JournalEntry[]
                            {
                                entry
                            });
                            entry.Contact = null;
                            if (count > 0)
                            {
                                List<long> chartOfAccountIds = jv.BookOfAccounts.Select((BookOfAccount a) => a.ChartOfAccountId).ToList<long>();
                                // Same account filter as above; a missing, deleted or foreign
                                // account throws KeyNotFoundException in the loop before the
                                // stored lines are replaced.
                                Dictionary<long, ChartOfAccount> charts = this._chartOfAccountHandler.FindList((ChartOfAccount b) => !b.IsDelete && chartOfAccountIds.Contains(b.Id) && b.CompanyId == this._currentProfile.Company.Id, new Expression<Func<ChartOfAccount, object>>[0]).ToDictionary((ChartOfAccount a) => a.Id, (ChartOfAccount a) => a);
                                int rowNumber = 0;
                                foreach (BookOfAccount bookOfAccount in from b in jv.BookOfAccounts
                                                                        orderby b.RowNumber
                                                                        select b)
                                {
                                    // The lines keep their DescriptionForeign exactly as given in
                                    // jv.
                                    this._bookOfAccountLogic.SetDebitCredit(charts[bookOfAccount.ChartOfAccountId], bookOfAccount);
                                    bookOfAccount.CompanyId = this._currentProfile.Company.Id;
                                    bookOfAccount.CreatedOn = now;
                                    bookOfAccount.BookOfAccountStatus = (BookOfAccountStatus)jv.Status;
                                    bookOfAccount.PostedDate = ((bookOfAccount.BookOfAccountStatus == BookOfAccountStatus.Pending) ? null : new DateTime?(jv.DocumentDate.Date));
                                    // If the document date is unchanged, the approval time stays
                                    // the entry's CreatedOn; a changed date uses the current
                                    // timestamp instead.
                                    bookOfAccount.ApprovedOn = ((bookOfAccount.BookOfAccountStatus == BookOfAccountStatus.Pending) ? null : new DateTime?(voidbackdate ? now : entry.CreatedOn));
                                    bookOfAccount.JournalEntryId = entry.Id;
                                    bookOfAccount.JournalEntry = entry;
                                    bookOfAccount.ChartOfAccount = charts[bookOfAccount.ChartOfAccountId];
                                    bookOfAccount.JournalEntry.Contact = null;
                                    bookOfAccount.RowNumber = rowNumber++;
                                    bookOfAccount.BookOfAccountIndex = this.CreateBookOfAccountIndex(entry, bookOfAccount);
                                }
                                // Replaces the stored lines of entry.Id in one UpdateBookOfAccount
                                // call, rather than the delete and save used by
                                // UpdateJournalEntry.
                                this._bookOfAccountMongoHandler.UpdateBookOfAccount(this._currentProfile.Company.Id, entry.Id, jv.BookOfAccounts.ToArray<BookOfAccount>());
                                entry.RuleCompileStatus = RuleCompileStatus.Compiled;
                                this._journalEntryHandler.Save(CreateUpdateMode.Update, new JournalEntry[]
                                {
                                    entry
                                });
                                this._journalEntryHandler.Detached(new JournalEntry[]
                                {
                                    entry
                                });
                            }
                        }
                        else
                        {
                            // A None-status entry is revived rather than edited. None of jv's
                            // fields or lines are applied; only the status, the Note and the
                            // stored lines change. The save result here is not added to count.
                            entry.Status = JournalEntryStatus.ApprovePost;
                            entry.Note = string.Empty;
                            entry.RuleCompileStatus = RuleCompileStatus.Compiling;
                            this._journalEntryHandler.Save(CreateUpdateMode.Update, new JournalEntry[]
                            {
                                entry
                            });
                            // Loads the entry's existing lines by company and entry Id.
                            List<BookOfAccount> bookOfAccounts = this._bookOfAccountMongoHandler.FindBookOfAccount(new long?(this._currentProfile.Company.Id), new long[]
                            {
                                entry.Id
                            });
                            bookOfAccounts.ToList<BookOfAccount>().ForEach(delegate (BookOfAccount b)
                            {
                                // Removes every occurrence of the English VoidDescription text
                                // from Description and the Thai one from DescriptionForeign.
                                // TrimEnd with an empty char array then strips trailing white
                                // space.
                                b.Description = b.Description.Replace(LblGeneralLedger.ResourceManager.TranslateResource("VoidDescription", CultureType.EN), string.Empty).TrimEnd(new char[0]);
                                if (b.DescriptionForeign != null)
                                {
                                    b.DescriptionForeign = b.DescriptionForeign.Replace(LblGeneralLedger.ResourceManager.TranslateResource("VoidDescription", CultureType.TH), string.Empty).TrimEnd(new char[0]);
                                }
                            }
                            );
                            // Returns the cleaned lines to Active status together with the entry.
                            this._bookOfAccountMongoHandler.ResetStatus(entry, bookOfAccounts, BookOfAccountStatus.Active);
                            entry.RuleCompileStatus = RuleCompileStatus.Compiled;
                            this._journalEntryHandler.Save(CreateUpdateMode.Update, new JournalEntry[]
                            {
                                entry
                            });
                            // Looks at None-status system entries with the same reference, of any
                            // document type. Each one whose DocumentSerial contains the revived
                            // entry's serial as a substring is voided, e.g. serial "JV-5" matches
                            // "JV-5-R".
                            foreach (JournalEntry entryPushing in this._journalEntryHandler.FindList((JournalEntry j) => j.Status == JournalEntryStatus.None && j.ReferenceId == jv.ReferenceId && j.ReferenceDocumentType == jv.ReferenceDocumentType && j.IsSystemDocument && j.CompanyId == this._currentProfile.Company.Id, new Expression<Func<JournalEntry, object>>[0]))
                            {
                                if (entryPushing.DocumentSerial.Contains(entry.DocumentSerial))
                                {
                                    entryPushing.Status = JournalEntryStatus.Void;
                                    entryPushing.RuleCompileStatus = RuleCompileStatus.Compiling;
                                    // In the revival branch, only these voids add to count, so it
                                    // may rise by zero or by several for one input entry.
                                    count += this._journalEntryHandler.Save(CreateUpdateMode.Update, new JournalEntry[]
                                    {
                                        entryPushing
                                    });
                                    this._journalEntryHandler.Detached(new JournalEntry[]
                                    {
                                        entryPushing
                                    });
                                    // Voids the voided entry's lines between its Compiling and
                                    // Compiled saves.
                                    this._bookOfAccountMongoHandler.VoidBookOfAccount(this._currentProfile.Company.Id, entryPushing.Id);
                                    entryPushing.RuleCompileStatus = RuleCompileStatus.Compiled;
                                    this._journalEntryHandler.Save(CreateUpdateMode.Update, new JournalEntry[]
                                    {
                                        entryPushing
                                    });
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
            // Here count mixes created, updated and voided entries, so the flag compares that
            // mixed total with the input count.
            return new Tuple<bool, IList<JournalEntry>>(count == JournalEntries.Count, JournalEntries);
        }
    }
}
