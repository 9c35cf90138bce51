/*
 * Manages journal entries for the current company. It reads approved system entries by their
 * source document and attaches their ledger lines from a separate book-of-account store. It also
 * splits a batch into updates (Id above zero) and creations. Creation first resolves contact names
 * to existing or new contacts and checks that the batch balances. Then, for each entry, it stamps
 * audit fields and serials, saves the header, saves its nonzero lines to the book-of-account
 * store, and saves the header again as compiled. Every query and saved row is scoped by the
 * company on the injected current profile.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Models;
using Dallanix.Data.Resources;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.WebSocket;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.IO;
using Dallanix.APIClient.Models;
using static Dallanix.Logic.GeneralLedger.JournalEntryLogic.DynamicQueryModel;
using static Dallanix.Logic.GeneralLedger.JournalEntryLogic;
using System.Data.Entity;
using System.Data;
using System.IO.Compression;
using System.Data.Common;
using System.Data.Entity.Core.Objects;

namespace Dallanix.Logic.GeneralLedger
{
    public partial class JournalEntryLogic : IJournalLogic
    {
        public class DynamicQueryModel
        {
        }

        #region Declare
        /// <summary>
        /// Supplies the company id that scopes every query and saved row, and the user id stamped
        /// on created and approved entries.
        /// </summary>
        private ICurrentProfile _currentProfile;
        private IJournalEntryDataHandler _journalEntryHandler;
        /// <summary>
        /// Store for ledger lines kept apart from journal headers; lines are read and written by
        /// company id and journal entry id.
        /// </summary>
        private BookOfAccountMongoHandler _bookOfAccountMongoHandler;
        private ITransactionDataHandler _transactionHandler;
        private TransactionLogic _transactionLogic;
        private IDataHandler<ChartOfAccount> _chartOfAccountHandler;
        private BookOfAccountLogic _bookOfAccountLogic;
        private FiscalYearLogic _fiscalYearLogic;
        private IContactService _contactService;
        private IDataHandler<JournalEntry> _journalEntryDataHandler;
        private ISimpleDataHandler<JournalEntry> _simpleDataHandler;
        private IDataHandler<DocumentSerialTicket> _documentSerialTicketDataHandler;
        #endregion

        #region Construtor
        public JournalEntryLogic(ICurrentProfile currentProfile,
            BookOfAccountMongoHandler bookOfAccountMongoHandler,
            IJournalEntryDataHandler journalEntryHandler,
            ITransactionDataHandler transactionHandler, TransactionLogic transactionLogic,
            IDataHandler<ChartOfAccount> chartOfAccountHandler,
            BookOfAccountLogic bookOfAccountLogic,
            FiscalYearLogic fiscalYearLogic,
            IContactService contactService,
             IDataHandler<JournalEntry> journalEntryDataHandler,
             ISimpleDataHandler<JournalEntry> simpleDataHandler,
             IDataHandler<DocumentSerialTicket> documentSerialTicketDataHandler)
        {
            _currentProfile = currentProfile;
            _journalEntryHandler = journalEntryHandler;
            _bookOfAccountMongoHandler = bookOfAccountMongoHandler;
            _transactionHandler = transactionHandler;
            _transactionLogic = transactionLogic;
            _chartOfAccountHandler = chartOfAccountHandler;
            _bookOfAccountLogic = bookOfAccountLogic;
            _fiscalYearLogic = fiscalYearLogic;
            _contactService = contactService;
            _journalEntryDataHandler = journalEntryDataHandler;
            _simpleDataHandler = simpleDataHandler;
            _documentSerialTicketDataHandler = documentSerialTicketDataHandler;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Passes the filters through unchanged with the current company id; the handler decides
        /// what a null status, id or document type means.
        /// </summary>
        public IList<JournalEntry> GetJournalEntryList(JournalEntryStatus? status, long? id, DocumentTypes? documentTypes)
        {
            return _journalEntryHandler.GetList(_currentProfile.Company.Id, status, id, documentTypes);
        }
        /// <summary>
        /// Returns the newest match by Id, e.g. approved system entries 12 and 15 for the same
        /// source give 15. Ledger lines are loaded only when a match exists; otherwise null is
        /// returned.
        /// </summary>
        public JournalEntry GetSystemJournalEntry(long referenceId, DocumentTypes referenceDocumentType)
        {
            var item = _journalEntryHandler.FindList(j => j.Status == JournalEntryStatus.Approved
                            && j.ReferenceId == referenceId
                            && j.ReferenceDocumentType == referenceDocumentType
                            && j.IsSystemDocument).OrderByDescending(a => a.Id).FirstOrDefault();
            if (item != null)
            {
                item.BookOfAccounts = _bookOfAccountMongoHandler.FindBookOfAccount(_currentProfile.Company.Id, item.Id);
            }
            return item;
        }
        /// <summary>
        /// Same filter as the single lookup, but returns every match newest first, with one
        /// ledger-line fetch per entry; no match gives an empty list.
        /// </summary>
        public List<JournalEntry> GetSystemJournalEntryList(long referenceId, DocumentTypes referenceDocumentType)
        {
            var itemlist = _journalEntryHandler.FindList(j => j.Status == JournalEntryStatus.Approved
                            && j.ReferenceId == referenceId
                            && j.ReferenceDocumentType == referenceDocumentType
                            && j.IsSystemDocument).OrderByDescending(a => a.Id).ToList();
            foreach (JournalEntry item in itemlist)
            {
                item.BookOfAccounts = _bookOfAccountMongoHandler.FindBookOfAccount(_currentProfile.Company.Id, item.Id);
            }
            return itemlist;
        }
        /// <summary>
        /// Updates run before creations. A group with no entries keeps its default of true and an
        /// empty list, so it never makes the flag false. The result lists created entries first,
        /// then updated ones, and its flag is true only when both parts report true.
        /// </summary>
        public Tuple<bool, IList<JournalEntry>> CreateUpdate(IList<JournalEntry> JournalEntries)
        {
            Tuple<bool, IList<JournalEntry>> updateList = new Tuple<bool, IList<JournalEntry>>(true, new List<JournalEntry>());
            Tuple<bool, IList<JournalEntry>> createList = new Tuple<bool, IList<JournalEntry>>(true, new List<JournalEntry>());
            var updateJournalEntryList = JournalEntries.Where(j => j.Id > 0).ToList();
            if (updateJournalEntryList != null && updateJournalEntryList.Count > 0)
            {
                updateList = UpdateJournalEntry(updateJournalEntryList);
            }
            var createJournalEntryList = JournalEntries.Where(j => j.Id <= 0).ToList();
            if (createJournalEntryList != null && createJournalEntryList.Count > 0)
            {
                createList = CreateJournalEntry(createJournalEntryList);
            }
            var newJournalEntries = createList.Item2.Concat(updateList.Item2).ToList();
            return new Tuple<bool, IList<JournalEntry>>(createList.Item1 && updateList.Item1, newJournalEntries);
        }
        #endregion

        #region Internal Method
        /// <summary>
        /// Resolves trimmed contact names on entries whose ContactId is 0 to contacts of the
        /// current company, skipping deleted ones. Purchase invoices and their credit notes map to
        /// Suppliers, sale invoices and their credit notes to Customers, and any other type to All.
        /// </summary>
        public IList<Contact> CreateInlineContact(IList<JournalEntry> JournalEntries, DocumentTypes documentType)
        {
            ContactTypes contactType = ContactTypes.All;

            if (documentType == DocumentTypes.PurchaseInvoice || documentType == DocumentTypes.PurchaseInvoiceCreditNote)
            {
                contactType = ContactTypes.Suppliers;
            }
            else if (documentType == DocumentTypes.SaleInvoice || documentType == DocumentTypes.SaleInvoiceCreditNote)
            {
                contactType = ContactTypes.Customers;
            }

            List<string> contactNames = JournalEntries.Where(c => c.ContactId == 0 && !string.IsNullOrEmpty(c.ContactName)).Select(s => s.ContactName.Trim()).ToList();
            //preload existing contact
            List<ContactView> existingContacts = _contactService.GetList(c => c.CompanyId == _currentProfile.Company.Id && contactNames.Contains(c.NameLocal.Trim()) && !c.IsDelete).ToList();
            //create new contact from the rest of contact
            List<Contact> newContacts = new List<Contact>();
            // When every name already exists, nothing is created.
            if (contactNames.Any(name => !existingContacts.Any(c => c.NameLocal.Trim() == name)))
            {

                // The check against newContacts stops a name repeated across entries from creating
                // two contacts, e.g. names A, A, B with B already existing create a single contact
                // A.
                contactNames.ForEach((name) =>
                {
                    if (existingContacts.Where(c => c.NameLocal.Trim() == name).Count() <= 0
                        && !newContacts.Any(c => c.NameLocal == name))
                    {
                        newContacts.Add(new Contact
                        {
                            NameLocal = name,
                            ContactType = contactType,
                            ContactGroup = ContactGroups.INDIVIDUAL,
                            Branch = "สำนักงานใหญ่",
                            BranchForeign = "Head Office"
                        });
                    }
                });
                // Each draft is replaced by the contact that CreateUpdate returns, so the ids
                // matched later come from the service's result.
                newContacts = newContacts.Select(c => _contactService.CreateUpdate(CreateUpdateMode.Create, c)).ToList();
            }
            // Existing matches are returned as bare contacts carrying only Id and trimmed name,
            // followed by the new contacts; if several existing contacts share a trimmed name, all
            // of them are returned.
            return existingContacts.Where(c => !newContacts.Select(s => s.Id).Contains(c.Id)).Select(s => new Contact { Id = s.Id, NameLocal = s.NameLocal.Trim() }).Concat(newContacts).ToList();
        }

        /// <summary>
        /// Contacts are resolved for the whole batch using the first entry's document type, so
        /// every entry gets that entry's contact type. Contact creation happens before the balance
        /// check, so an unbalanced batch throws after any new contacts are already saved but before
        /// any entry is saved.
        /// </summary>
        public Tuple<bool, IList<JournalEntry>> CreateJournalEntry(IList<JournalEntry> JournalEntries)
        {
            int count = 0;
            //create contact
            IList<Contact> contacts = CreateInlineContact(JournalEntries, JournalEntries.Select(s => s.DocumentType).FirstOrDefault());
            if (ValidateDebiCredit(JournalEntries))
            {


                foreach (JournalEntry jv in JournalEntries)
                {

                    //set contact
                    if (!string.IsNullOrEmpty(jv.ContactName) && jv.ContactId == 0)
                    {
                        // First matches on the trimmed name. A contact with Id 0 leaves the entry
                        // with a null ContactId rather than 0.
                        jv.ContactId = contacts.Where(c => c.NameLocal == jv.ContactName.Trim()).First().Id;
                        if (jv.ContactId == 0)
                        {
                            jv.ContactId = null;
                        }
                    }
                    // One timestamp is shared by the entry's created, modified and approved times
                    // and by every line's created and approved times.
                    var dtNow = DateTime.Now;
                    jv.CreatedOn = dtNow;
                    jv.CreatedBy = _currentProfile.User.Id;
                    jv.CompanyId = _currentProfile.Company.Id;
                    jv.ModifiedBy = _currentProfile.User.Id;
                    jv.ContactName = jv.ContactName == null ? string.Empty : jv.ContactName.Trim();
                    jv.ModifiedOn = dtNow;
                    // Stays Pending until the lines are stored, then becomes Success with the
                    // second header save.
                    jv.RuleCompileStatus = RuleCompileStatus.Pending;
                    if (string.IsNullOrEmpty(jv.DescriptionForeign))
                    {
                        jv.DescriptionForeign = jv.Description;
                    }
                    // Approved entries get a serial from document type and date, a new transaction
                    // number and the company's ledger numbering type. Every other status gets a
                    // draft serial from the document type alone.
                    if (jv.Status == JournalEntryStatus.Approved)
                    {
                        jv.DocumentSerial = NewLastDocumentSerial(jv.DocumentType, jv.DocumentDate);
                        jv.ApprovedBy = _currentProfile.User.Id;
                        jv.ApprovedOn = dtNow;
                        jv.Status = JournalEntryStatus.Approved;
                        jv.TransactionNo = NewTransactionNumber();
                        jv.RunningNumberType = _currentProfile.Company.CompanyPreferences.GeneralLedgerRunningNumberType;

                    }
                    else
                    {
                        jv.RunningNumberType = RunningNumberType.SerialDraft;
                        jv.DocumentSerial = this.NewLastDraftDocumentSerial(jv.DocumentType);
                    }
                    // Lines with zero value or no account are dropped here and are never stored.
                    var bookOfAccnts = jv.BookOfAccounts.Where(b => b.Value != 0M && b.ChartOfAccountId != 0).ToList();
                    // The create save gives jv the Id the lines point to. The count sums the save
                    // results, and the returned flag compares that sum with the batch size, e.g.
                    // three entries each returning 1 give 3 equals 3, true.
                    count += _journalEntryHandler.Save(CreateUpdateMode.Create, jv);
                    _journalEntryHandler.Detached(jv);
                    jv.Contact = null; //this makes journal can be saved multiple times without serializing error
                    var ids = bookOfAccnts.Select(a => a.ChartOfAccountId).ToList();
                    // Accounts are fetched once per entry, limited to undeleted accounts of the
                    // current company.
                    var chartOfAccountDict = _chartOfAccountHandler.FindList(b => !b.IsDelete && ids.Contains(b.Id) && b.CompanyId == _currentProfile.Company.Id).ToDictionary(a => a.Id, a => a);
                    var index = 0;
                    // Lines are visited in their incoming RowNumber order and renumbered from 0,
                    // e.g. row numbers 5, 2, 9 become 1, 0, 2.
                    foreach (var bookOfAccount in bookOfAccnts.OrderBy(a => a.RowNumber))
                    {
                        // This looks up each kept line in a dictionary built from those lines, so
                        // a line whose account is missing, deleted or of another company throws
                        // KeyNotFoundException.
                        _bookOfAccountLogic.SetDebitCredit(chartOfAccountDict[bookOfAccount.ChartOfAccountId], bookOfAccount);
                        bookOfAccount.CompanyId = _currentProfile.Company.Id;
                        bookOfAccount.CreatedOn = dtNow;
                        if (string.IsNullOrEmpty(bookOfAccount.DescriptionForeign) || !jv.IsSystemDocument)
                        {
                            bookOfAccount.DescriptionForeign = bookOfAccount.Description;
                        }
                        // The line status is a direct cast of the entry status, so the two enums
                        // must share numeric values. Draft lines get no posted or approved date;
                        // other lines post on the document date with the time removed.
                        bookOfAccount.BookOfAccountStatus = (BookOfAccountStatus)jv.Status;
                        bookOfAccount.PostedDate = bookOfAccount.BookOfAccountStatus == BookOfAccountStatus.Draft ? (DateTime?)null : jv.DocumentDate.Date;
                        bookOfAccount.ApprovedOn = bookOfAccount.BookOfAccountStatus == BookOfAccountStatus.Draft ? (DateTime?)null : dtNow;
                        bookOfAccount.JournalEntryId = jv.Id;
                        bookOfAccount.JournalEntry = jv;
                        bookOfAccount.ChartOfAccount = chartOfAccountDict[bookOfAccount.ChartOfAccountId];
                        bookOfAccount.RowNumber = index++;
                        // Built last, after every other field on the line is filled, from the
                        // entry and the line.
                        bookOfAccount.BookOfAccountIndex = CreateBookOfAccountIndex(jv, bookOfAccount);
                    }
                    // All kept lines of one entry are written in a single call after the loop.
                    _bookOfAccountMongoHandler.SaveBookOfAccount(bookOfAccnts.ToArray());
                    jv.RuleCompileStatus = RuleCompileStatus.Success;
                    // This second save records the Success status; its return value is not added
                    // to the count.
                    _journalEntryHandler.Save(CreateUpdateMode.Update, jv);
                    _journalEntryHandler.Detached(jv);
                }
            }
            else
            {
                throw new Exception("Debit and Credit didn't balance");
            }
            // The same entry objects are returned, now carrying their ids, serials, audit fields
            // and trimmed contact names.
            return new Tuple<bool, IList<JournalEntry>>(count == JournalEntries.Count, JournalEntries);
        }

        #endregion


    }
}
