/*
 * Builds document serial numbers, draft labels and transaction numbers for journal entries, and
 * searches and pages journal entries. Every method reads the company id and preferences from
 * `_currentProfile.Company`, and the preferences decide both the serial prefix and the
 * running-number scheme. Counters are advanced through `GenerateDocumentSerial` on the handler's
 * context, and read back without advancing from `DocumentSerialTicket` rows or the draft cache.
 * The search methods query entries first, then fetch their book-of-account lines from
 * `_bookOfAccountMongoHandler` in one call and attach them to each entry ordered by `RowNumber`.
 */
using AutoMapper;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Models.SimpleModel;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces.GeneralLedger;
using Dallanix.Logic.Models;
using PagedList;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MyExtension = Dallanix.Data.Extensions;

namespace Dallanix.Logic.GeneralLedger
{
    public partial class JournalEntryLogic : IJournalLogic
    {
        /// <summary>
        /// Advances and formats the next final serial for a document type. Types without a
        /// preference prefix return an empty string before any counter is touched, so no number is
        /// used up for them.
        /// </summary>
        public string NewLastDocumentSerial(DocumentTypes documentType, DateTime? DocumentDate)
        {
            var documentSerialNoPrefix = string.Empty;
            switch (documentType)
            {
                case DocumentTypes.JournalVoucher:
                    documentSerialNoPrefix = this._currentProfile.Company.CompanyPreferences.JournalVoucherPrefix;
                    break;
                case DocumentTypes.ConversionBalance:
                    documentSerialNoPrefix = this._currentProfile.Company.CompanyPreferences.ConversionBalancePrefix;
                    break;
                case DocumentTypes.BillVouchure:
                    documentSerialNoPrefix = this._currentProfile.Company.CompanyPreferences.PurchaseVoucherPrefix;
                    break;
                case DocumentTypes.Invoice:
                    documentSerialNoPrefix = this._currentProfile.Company.CompanyPreferences.SalesVoucherPrefix;
                    break;
                case DocumentTypes.ElectricVoucherPayment:
                    documentSerialNoPrefix = this._currentProfile.Company.CompanyPreferences.PaymentVoucherPrefix;
                    break;
                case DocumentTypes.ElectricVoucherReceipt:
                    documentSerialNoPrefix = this._currentProfile.Company.CompanyPreferences.ReceivedVoucherPrefix;
                    break;
                default:
                    return string.Empty;
            }

            int RunningNumber = 0;
            string NewDocumentSerial = string.Empty;
            // The counter is advanced here, before formatting, so every call uses up a number even
            // if the caller later discards the serial. The scheme and date passed in decide which
            // counter bucket is advanced.
            RunningNumber = (int)(_journalEntryHandler.Context() as InvoicingEntities).GenerateDocumentSerial(_currentProfile.Company.Id,
                documentType,
                _currentProfile.Company.CompanyPreferences.GeneralLedgerRunningNumberType,
                DocumentDate);
            // Zero padding sets only a minimum width, so larger numbers just make a longer serial.
            // Example: prefix "JV" with running number 42 gives "JV000042"; under YearMonth a
            // March date gives "JV" + year + "03" + "0042". If the scheme matches none of the
            // three cases, an empty string is returned.
            switch (_currentProfile.Company.CompanyPreferences.GeneralLedgerRunningNumberType)
            {
                case RunningNumberType.Runningnumber:
                    NewDocumentSerial = documentSerialNoPrefix + RunningNumber.ToString("000000");
                    break;
                case RunningNumberType.YearMonth:
                    // YearMonth and Year read `DocumentDate.Value`, so a null date throws
                    // `InvalidOperationException` under these schemes; only Runningnumber
                    // tolerates a null date.
                    NewDocumentSerial = documentSerialNoPrefix + DocumentDate.Value.Year.ToString() + DocumentDate.Value.Month.ToString("00") + RunningNumber.ToString("0000");
                    break;
                case RunningNumberType.Year:
                    NewDocumentSerial = documentSerialNoPrefix + DocumentDate.Value.Year.ToString() + RunningNumber.ToString("000000");
                    break;
            }
            return NewDocumentSerial;
        }

        /// <summary>
        /// Advances the counter of the matching draft type and returns a label such as "Draft
        /// Invoice" followed by the unpadded number.
        /// </summary>
        private string NewLastDraftDocumentSerial(DocumentTypes documentType)
        {
            var DarftDocType = this.ReverseDocumentType(documentType);

            // Draft counters always use the plain running-number scheme with no date, so draft
            // numbering never restarts by year or month.
            int RunningNumber = (int)(_journalEntryHandler.Context() as InvoicingEntities).GenerateDocumentSerial(_currentProfile.Company.Id,
                DarftDocType,
                RunningNumberType.Runningnumber);

            // Stores the new number in the cache that `GetLastDraftNumber` reads first, keeping
            // its preview in step with the counter just advanced.
            DocumentSerialExtensions.SetDocumentSerialToRedis(_currentProfile.Company, DarftDocType, DateTime.Now, RunningNumberType.Runningnumber, RunningNumber);

            string NewDocumentSerial = string.Empty;
            // Types outside these five cases leave the label empty, so the result is the bare
            // number.
            switch (documentType)
            {
                case DocumentTypes.JournalVoucher:
                    NewDocumentSerial = DraftJournalEntryPrefix.DraftJournalVoucher.ToString();
                    break;
                case DocumentTypes.BillVouchure:
                    NewDocumentSerial = DraftJournalEntryPrefix.DraftBillVouchure.ToString();
                    break;
                case DocumentTypes.Invoice:
                    NewDocumentSerial = DraftJournalEntryPrefix.DraftInvoice.ToString();
                    break;
                case DocumentTypes.ElectricVoucherPayment:
                    NewDocumentSerial = DraftJournalEntryPrefix.DraftElectricVoucherPayment.ToString();
                    break;
                case DocumentTypes.ElectricVoucherReceipt:
                    NewDocumentSerial = DraftJournalEntryPrefix.DraftElectricVoucherReceipt.ToString();
                    break;
            }
            // The enum name gets a space after "Draft": `DraftBillVouchure` becomes "Draft
            // BillVouchure", and running number 7 then gives "Draft BillVouchure7".
            NewDocumentSerial = NewDocumentSerial.Replace("Draft", "Draft ");
            return NewDocumentSerial = NewDocumentSerial + RunningNumber.ToString();
        }

        /// <summary>
        /// Advances a company-wide counter kept under `DocumentTypes.Transactions`, separate from
        /// every document serial counter and not tied to a date.
        /// </summary>
        private long NewTransactionNumber()
        {
            return (_journalEntryHandler.Context() as InvoicingEntities).GenerateDocumentSerial(_currentProfile.Company.Id,
                DocumentTypes.Transactions,
                RunningNumberType.Runningnumber);
        }

        /// <summary>
        /// Returns false when an entry's debits and credits differ, or when reading or converting a
        /// line value throws.
        /// </summary>
        public bool ValidateDebiCredit(IList<JournalEntry> journalEntrys)
        {
            try
            {
                // An empty list returns true, and an entry with no lines sums 0 on both sides and
                // counts as balanced. Example: debits 100 and 50 against one credit of 150 pass;
                // the first unbalanced entry stops the loop.
                foreach (var sale in journalEntrys)
                {
                    var debit = sale.BookOfAccounts.Where(b => b.DebitCredit == FinancialTransactionType.DEBIT).Sum(b => Convert.ToDecimal(b.Value));
                    var credit = sale.BookOfAccounts.Where(b => b.DebitCredit == FinancialTransactionType.CREDIT).Sum(b => Convert.ToDecimal(b.Value));
                    if (debit != credit)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns at most one neighbour of an entry, with the same status, company and document
        /// type, ordered by `DocumentSerialNoPrefix`.
        /// </summary>
        public IJournalListResult FindNextPreviousJournalEntry(long documentId, FindType findType, string culture)
        {
            var db = _journalEntryHandler.Context() as InvoicingEntities;
            // Canceled entries cannot be the starting point, and a missing or canceled id gives
            // null here, so there is no neighbour to return.
            var current = _journalEntryHandler.Find(c => c.Id == documentId && c.CompanyId == _currentProfile.Company.Id && c.Status != JournalEntryStatus.DELETE);
            if (current == null)
            {
                return new JournalListResult() { List = new List<IJournalResult>() };
            }
            // Only the current entry's own type is searched, so stepping never crosses from one
            // voucher kind to another.
            var documentTypes = new List<DocumentTypes>() { current.DocumentType };
            List<JournalEntry> lstResult = null;
            JournalEntry data = null;
            switch (findType)
            {
                case FindType.Next:

                    // Keeps only entries after the current one and sorts them ascending, so the
                    // first row is the nearest next entry. `Include("Contact")` loads each entry's
                    // contact with it.
                    lstResult = (from c in db.JournalEntry.Include("Contact")
                                 where c.Status == current.Status
                                 && c.CompanyId == current.CompanyId
                                 && documentTypes.Contains(c.DocumentType)
                                 && c.Id != current.Id
                                 && c.DocumentSerialNoPrefix > current.DocumentSerialNoPrefix
                                 orderby c.DocumentSerialNoPrefix
                                     ascending
                                 select c).ToList();
                    break;

                case FindType.Previous:
                    // The mirror of Next: only entries before the current one, sorted descending,
                    // so the first row is the nearest previous entry.
                    lstResult = (from c in db.JournalEntry.Include("Contact")
                                 where c.Status == current.Status
                                 && c.CompanyId == current.CompanyId
                                 && documentTypes.Contains(c.DocumentType)
                                 && c.Id != current.Id
                                 && c.DocumentSerialNoPrefix < current.DocumentSerialNoPrefix
                                 orderby c.DocumentSerialNoPrefix
                                     descending
                                 select c).ToList();
                    break;
            }

            var query = new List<IJournalResult>();
            if (lstResult != null)
            {
                if (lstResult.Count > 0)
                {
                    data = lstResult.FirstOrDefault();
                    var allbooks = new List<BookOfAccount>();

                    // Lines are fetched only for the chosen neighbour. The result is filtered
                    // again by `JournalEntryId` and sorted by `RowNumber` before being attached.
                    allbooks = this._bookOfAccountMongoHandler.FindBookOfAccount(_currentProfile.Company.Id, journalEntryId: new long[] { data.Id });

                    data.BookOfAccounts = allbooks.Where(b => b.JournalEntryId == data.Id).OrderBy(b => b.RowNumber).ToList();
                    query.Add(data.ToGridRecord(culture));
                }
            }

            // `Total` counts every matching entry in that direction, while `List` holds at most
            // one, so a caller can tell how many steps remain.
            var result = new JournalListResult()
                         {
                             CurrentPage = 1,
                             Total = lstResult.Count(),
                             List = query
                         };

            return result;
        }

        /// <summary>
        /// Runs `FindBy` and converts its entries to grid records in the given culture, passing
        /// through `CurrentPage` and `Total` unchanged.
        /// </summary>
        public IJournalListResult FindResultBy(SimpleQuery _searchQuery, string _culture)
        {
            var list = this.FindBy(_searchQuery);
            var result = new JournalListResult()
                         {
                             CurrentPage = list.CurrentPage,
                             Total = list.Total,
                             List = list.List.Select(s => s.ToGridRecord(_culture)).ToList(),
                         };

            return result;
        }

        /// <summary>
        /// The base query always excludes deleted entries and other companies' entries, whatever
        /// filter is added later. A null search query returns every such entry.
        /// </summary>
        public SimpleList<JournalEntry> FindBy(SimpleQuery _searchQuery)
        {
            var predicate = this._journalEntryDataHandler.GetQuery(c => c.Status != JournalEntryStatus.DELETE && c.CompanyId == _currentProfile.Company.Id, c => c.Contact);

            if (_searchQuery != null)
            {
                predicate = _searchQuery.JournalEntryFilter(predicate);
            }

            int page = _searchQuery?.CurrentPage ?? 1;
            // A missing page defaults to 1 and a missing size to 20. These defaults affect only
            // the reported page, because paging below needs both values to be supplied.
            int pageSize = _searchQuery?.PageSize ?? 20;

            var pageList = new SimpleList<JournalEntry>();
            pageList.Query = predicate;
            // `Total` is counted on the filtered query before paging, so it reports all matches,
            // not the size of the current page.
            pageList.Total = predicate.Count();
            pageList.CurrentPage = page;

            // `ToPagedList` takes a 1-based page number. Example: page 2 with size 20 returns
            // matches 21 to 40.
            if (_searchQuery?.CurrentPage != null && _searchQuery.PageSize.HasValue)
            {
                pageList.List = predicate.ToPagedList(page, pageSize);
            }
            else
            {
                pageList.List = predicate.ToList();
            }

            var allbooks = new List<BookOfAccount>();
            // The culture comes from the current thread, not from a parameter. Only "th" picks
            // `NameLocal`; every other language gets `NameForeign`.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            // When the page is empty, the line store and chart lookups are skipped and entries
            // keep whatever `BookOfAccounts` they had.
            if (pageList.List.ToList().Count > 0)
            {
                allbooks = this._bookOfAccountMongoHandler.FindBookOfAccount(_currentProfile.Company.Id, journalEntryId: pageList.List.Select(j => j.Id).ToArray());

                var BoaChartIds = allbooks.Select(x => x.ChartOfAccountId);
                // Charts are loaded in one query for all line chart ids. Deleted charts and charts
                // of other companies are left out, so their lines keep their existing chart
                // fields.
                var BoaCharts = _chartOfAccountHandler.FindList(b => b.IsDelete == false && BoaChartIds.Contains(b.Id) && b.CompanyId == _currentProfile.Company.Id);
                // `ToList` copies the references but not the lines, so the assignments below
                // change the same objects that are attached to the entries later.
                allbooks.ToList().ForEach(b =>
                {
                    var c = BoaCharts.Where(chart => chart.Id == b.ChartOfAccountId).FirstOrDefault();
                    if (c != null)
                    {
                        b.ChartOfAccount = c;
                        b.ChartOfAccountName = (culture == "th" ? c.NameLocal : c.NameForeign);
                        b.ChartOfAccountId = c.Id;
                    }
                });

                // Runs after the chart names are set, so each entry gets lines that already carry
                // names, filtered by entry id and ordered by `RowNumber`.
                pageList.List.ToList().ForEach(c =>
                {
                    c.BookOfAccounts = allbooks.Where(b => b.JournalEntryId == c.Id).OrderBy(b => b.RowNumber).ToList();
                });
            }

            return pageList;
        }

        /// <summary>
        /// Previews the current counter value as a formatted serial without advancing it. The value
        /// is returned as an object that holds a string.
        /// </summary>
        public object GetLastDocumentSerial(DocumentTypes documentType, DateTime? documentDate)
        {
            string DocumentSerialPrefix = string.Empty;
            switch (documentType)
            {
                case DocumentTypes.JournalVoucher:
                    DocumentSerialPrefix = this._currentProfile.Company.CompanyPreferences.JournalVoucherPrefix;
                    break;
                case DocumentTypes.ConversionBalance:
                    DocumentSerialPrefix = this._currentProfile.Company.CompanyPreferences.JournalVoucherPrefix;
                    break;
                case DocumentTypes.BillVouchure:
                    DocumentSerialPrefix = this._currentProfile.Company.CompanyPreferences.PurchaseVoucherPrefix;
                    break;
                case DocumentTypes.Invoice:
                    DocumentSerialPrefix = this._currentProfile.Company.CompanyPreferences.SalesVoucherPrefix;
                    break;
                case DocumentTypes.ElectricVoucherPayment:
                    DocumentSerialPrefix = this._currentProfile.Company.CompanyPreferences.PaymentVoucherPrefix;
                    break;
                case DocumentTypes.ElectricVoucherReceipt:
                    DocumentSerialPrefix = this._currentProfile.Company.CompanyPreferences.ReceivedVoucherPrefix;
                    break;
                default:
                    return string.Empty;
            }

            // Stays 1 when no ticket matches, so a counter that has never been used previews as
            // number 1.
            long RunningNumber = 1;
            string lastDocument = string.Empty;
            Expression<Func<DocumentSerialTicket, bool>> query = null;


            // The ticket filter narrows to the same bucket the counter uses: all time for
            // Runningnumber, the year and month of `documentDate` for YearMonth, and its year for
            // Year.
            switch (_currentProfile.Company.CompanyPreferences.GeneralLedgerRunningNumberType)
            {
                case RunningNumberType.Runningnumber:
                    query = d => d.CompanyId == _currentProfile.Company.Id && d.DocumentType == documentType
                                                                           && d.RunningNumberType == _currentProfile.Company.CompanyPreferences.GeneralLedgerRunningNumberType;
                    break;
                case RunningNumberType.YearMonth:
                    query = d => d.CompanyId == _currentProfile.Company.Id && d.DocumentType == documentType
                                                                           && d.RunningNumberType == _currentProfile.Company.CompanyPreferences.GeneralLedgerRunningNumberType
                                                                           && d.RunningNumberYear == documentDate.Value.Year && d.RunningNumberMonth == documentDate.Value.Month;
                    break;
                case RunningNumberType.Year:

                    query = d => d.CompanyId == _currentProfile.Company.Id && d.DocumentType == documentType
                                                                           && d.RunningNumberType == _currentProfile.Company.CompanyPreferences.GeneralLedgerRunningNumberType
                                                                           && d.RunningNumberYear == documentDate.Value.Year;
                    break;
            }

            var documentSerialTicket = _documentSerialTicketDataHandler.Find(query);

            // The ticket's stored number is shown as it is, with no one added, unlike
            // `GetLastDraftNumber`.
            if (documentSerialTicket != null)
            {
                RunningNumber = documentSerialTicket.RunningNumber;
            }

            // Uses the same layout as `NewLastDocumentSerial`. Example: prefix "PV" with ticket
            // number 41 under Runningnumber gives "PV000041".
            switch (_currentProfile.Company.CompanyPreferences.GeneralLedgerRunningNumberType)
            {
                case RunningNumberType.Runningnumber:
                    lastDocument = DocumentSerialPrefix + RunningNumber.ToString("000000");
                    break;
                case RunningNumberType.YearMonth:
                    lastDocument = DocumentSerialPrefix + documentDate.Value.Year.ToString() + documentDate.Value.Month.ToString("00") + RunningNumber.ToString("0000");
                    break;
                case RunningNumberType.Year:
                    lastDocument = DocumentSerialPrefix + documentDate.Value.Year.ToString() + RunningNumber.ToString("000000");
                    break;
            }

            return lastDocument;
        }

        /// <summary>
        /// Previews the next draft label for a document type without advancing any counter.
        /// </summary>
        public string GetLastDraftNumber(DocumentTypes documentType)
        {
            var DarftDocType = this.ReverseDocumentType(documentType);

            // A cached value of 0 means nothing is cached for the draft type. A non-zero cached
            // value is used as it is, because `NewLastDraftDocumentSerial` stores the number it
            // just issued.
            long RunningNumber = DocumentSerialExtensions.GetDocumentSerialFromRedis(_currentProfile.Company, DarftDocType, DateTime.Now, RunningNumberType.Runningnumber);

            if (RunningNumber == 0)
            {
                var documentSerialTicket = _documentSerialTicketDataHandler.Find(d => d.CompanyId == _currentProfile.Company.Id && d.DocumentType == DarftDocType && d.RunningNumberType == RunningNumberType.Runningnumber);
                if (documentSerialTicket != null)
                {
                    // With no cached value, the next number is worked out from the stored ticket.
                    // Example: ticket 7 gives "Draft Invoice8"; with no ticket the preview number
                    // is 1.
                    RunningNumber = documentSerialTicket.RunningNumber + 1;
                }
                else
                {
                    RunningNumber = 1;
                }
            }

            string NewDocumentSerial = string.Empty;
            switch (documentType)
            {
                case DocumentTypes.JournalVoucher:
                    NewDocumentSerial = DraftJournalEntryPrefix.DraftJournalVoucher.ToString();
                    break;
                case DocumentTypes.BillVouchure:
                    NewDocumentSerial = DraftJournalEntryPrefix.DraftBillVouchure.ToString();
                    break;
                case DocumentTypes.Invoice:
                    NewDocumentSerial = DraftJournalEntryPrefix.DraftInvoice.ToString();
                    break;
                case DocumentTypes.ElectricVoucherPayment:
                    NewDocumentSerial = DraftJournalEntryPrefix.DraftElectricVoucherPayment.ToString();
                    break;
                case DocumentTypes.ElectricVoucherReceipt:
                    NewDocumentSerial = DraftJournalEntryPrefix.DraftElectricVoucherReceipt.ToString();
                    break;
            }

            NewDocumentSerial = NewDocumentSerial.Replace("Draft", "Draft ");

            // The number is appended without padding, the same as in `NewLastDraftDocumentSerial`.
            return NewDocumentSerial + RunningNumber;
        }

        /// <summary>
        /// Maps each of the five final types to its draft type and back, so applying it twice
        /// returns the original for these ten values. Any other type maps to `JournalVoucher`.
        /// </summary>
        private DocumentTypes ReverseDocumentType(DocumentTypes documentType)
        {
            switch (documentType)
            {
                case DocumentTypes.JournalVoucher:
                    return DocumentTypes.DraftSendJournalVoucher;
                case DocumentTypes.BillVouchure:
                    return DocumentTypes.DraftSendBillVouchure;
                case DocumentTypes.Invoice:
                    return DocumentTypes.DraftSendInvoice;
                case DocumentTypes.ElectricVoucherPayment:
                    return DocumentTypes.DraftSendElectricVoucherPayment;
                case DocumentTypes.ElectricVoucherReceipt:
                    return DocumentTypes.DraftSendElectricVoucherReceipt;
                case DocumentTypes.DraftSendJournalVoucher:
                    return DocumentTypes.JournalVoucher;
                case DocumentTypes.DraftSendBillVouchure:
                    return DocumentTypes.BillVouchure;
                case DocumentTypes.DraftSendInvoice:
                    return DocumentTypes.Invoice;
                case DocumentTypes.DraftSendElectricVoucherPayment:
                    return DocumentTypes.ElectricVoucherPayment;
                case DocumentTypes.DraftSendElectricVoucherReceipt:
                    return DocumentTypes.ElectricVoucherReceipt;
                default:
                    return DocumentTypes.JournalVoucher;
            }
        }
    }
}
