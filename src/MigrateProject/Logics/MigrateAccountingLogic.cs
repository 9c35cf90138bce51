/*
 * Rebuilds a company's general ledger during a migration. It can run stored procedures that seed
 * the chart of accounts. It can soft-delete earlier voucher journals and remove their ledger lines
 * from MongoDB. It can also regenerate journals and ledger lines from migrated business documents.
 * CreateJournalEntries reads the documents in date and type order, pairs each with its MongoDB
 * copy, and calls _createJournalEntry to build numbered vouchers; after saving them it passes them
 * to _createBookOfAccounts, which builds debit and credit lines through the shared _boaService,
 * closes one-cent gaps, keeps running balances per account and inserts all lines in one batch.
 * _getRevenues and _getExpenses group product item totals by chart account for those lines.
 */
using Core.Interface;
using Core.Extensions;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.MigrateProject.Extensions;
using Dallanix.Logic.MigrateProject.Logics;
using Dallanix.Logic.MigrateProject.Models;
using Dallanix.Data.Handlers;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using AutoMapper;

namespace Dallanix.Logic.MigrateProject.Logics
{
    /// <summary>
    /// Migration logic for accounting data. Every method works on the company and user held by
    /// _currentProfile, and reuses state such as _context, _boaService, _helpers and _vatRate,
    /// which this class does not declare and so takes from BaseMigrateLogic.
    /// </summary>
    public class MigrateAccountingLogic : BaseMigrateLogic
    {
        /// <summary>
        /// Passes every injected handler and service to the base class in the same order, with null
        /// as the last base argument. The constructor keeps no state of its own.
        /// </summary>
        public MigrateAccountingLogic(
            ICurrentProfile currentProfile,
            IDataHandler<ChartOfAccount> coaHandler,
            IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandler,
            IMongoDataHandler<TaxDocument, IMongoDBContext> taxMongoHandler,
            IMongoDataHandler<MongoProductInventory, IGLMongoDBContext> inventoryMongoHandler,
            IMongoDataHandler<BookOfAccount, IGLMongoDBContext> bookOfAccountHandler,
            IDataHandler<ProductInventory> productInventoryHandler,
            IDataHandler<User> userHandler,
            IDataHandler<JournalEntry> journalHandler,
            IDataHandler<Receipt> receiptHandler,
            IDataHandler<Invoice> invoiceHandler,
            IDataHandler<CreditNote> creditNoteHandler,
            IDataHandler<DebitNote> debitNoteHandler,
            IDataHandler<DocumentReference> documentReferenceHandler,
            IDataHandler<DocumentSerialTicket> docSerialTicketHandler,
            IBookOfAccountService<Invoice, MongoDocument> invoiceBoaService,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            BookOfAccountMongoHandler bookOfAccountMongoHandler,
            IDataHandler<CompanyMigrations> companyMigrationsHandler,
            IDataHandler<ProductList> productHandler,
            IDataHandler<CompanyProduct> companyProductHandler,
            SettingMongoDataHandler settingGlobalHandler,IDataHandler<CompanySubscription> companySubscriptionHandler)
            : base(currentProfile, coaHandler, mongoHandler, taxMongoHandler, inventoryMongoHandler, bookOfAccountHandler, productInventoryHandler, userHandler, 
                  journalHandler, receiptHandler, invoiceHandler, creditNoteHandler, debitNoteHandler, documentReferenceHandler, docSerialTicketHandler, 
                  invoiceBoaService, systemChartOfAccountHandler, bookOfAccountMongoHandler, companyMigrationsHandler, productHandler, companyProductHandler, 
                  settingGlobalHandler, companySubscriptionHandler, null)
        {
        }

        /// <summary>
        /// Runs the two chart-of-accounts stored procedures for the current company, the plain
        /// chart first and the system chart second, in that fixed order.
        /// </summary>
        public void GenerateChartOfAccounts()
        {
            // One parameter array carries the company id to both stored procedure calls below.
            var parameters = new SQLiteParameter[]
            {
                new SQLiteParameter
                {
                    ParameterName = "@companyId",
                    Value = _currentProfile.Company.Id,
                }
            };

            // Runs before the transaction below is opened, so a rollback of the second procedure
            // does not undo what this one wrote.
            _context.Database.ExecuteSqlCommand("exec GenerateChartOfAccount @companyId", parameters);

            using (var transaction = _context.Database.BeginTransaction())
            {
                try
                {
                    // Only this procedure runs inside the explicit transaction, so it is the only
                    // step the rollback below can take back.
                    _context.Database.ExecuteSqlCommand("exec GenerateSystemChartOfAccount @companyId", parameters);

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any exception rolls back the system chart procedure and is passed on to the
                    // caller; nothing is retried.
                    transaction.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Marks the company's generated voucher journals as deleted in SQL and removes their
        /// ledger lines from MongoDB. It returns true whenever it reaches the end; errors from
        /// either store propagate as exceptions.
        /// </summary>
        public bool DeleteJournalEntries()
        {
            // Covers the four voucher types that CreateJournalEntries produces (SV, RV, PV, UV)
            // plus JV and BP.
            var journalTypes = new List<DocumentTypes>() { DocumentTypes.UV, DocumentTypes.PV, DocumentTypes.SV, DocumentTypes.RV, DocumentTypes.JV, DocumentTypes.BP };

            // Journals already in Delete status are left out, so a repeated run only touches
            // journals created since the last one.
            var journalEntries = _journalHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.Status != JournalEntryStatus.Delete && journalTypes.Contains(c.DocumentType)).ToList();

            // The ids are captured before the status change so the MongoDB filter below matches
            // only lines of the journals found here; with no journals the In filter gets an empty
            // array and matches nothing.
            var journalIds = journalEntries.Select(s => s.Id).ToList();

            journalEntries.ForEach(delegate (JournalEntry journal)
            {
                journal.Status = JournalEntryStatus.Delete;
            });

            // Journals stay in SQL with Delete status, while their ledger lines below are removed
            // outright.
            _journalHandler.Save(CreateUpdateMode.Modified, journalEntries.ToArray());

            // Clean up journalentry
            MongoDB.Driver.FilterDefinition<BookOfAccount> filter = MongoDB.Driver.Builders<BookOfAccount>.Filter.Eq(eq => eq.CompanyId, _currentProfile.Company.Id) &
                MongoDB.Driver.Builders<BookOfAccount>.Filter.In(eq => eq.JournalEntry.DocumentType, journalTypes.ToArray()) &
                MongoDB.Driver.Builders<BookOfAccount>.Filter.In(f => f.JournalEntryId, journalIds.ToArray());

            // A ledger line is removed only when company, the journal's document type and the
            // journal id all match the filter.
            _bookOfAccountHandler.DeleteMany(filter);


            return true;
        }

        /// <summary>
        /// Creates voucher journals and ledger lines for every migrated accounting document of the
        /// company. Documents are processed in a fixed order so that running numbers and
        /// transaction numbers follow document dates. Journals are saved first and ledger lines
        /// second. The method returns true once both steps finish.
        /// </summary>
        public bool CreateJournalEntries()
        {
            // Every processed document model is collected here, even when it produced no journal,
            // so _createBookOfAccounts can find the model behind each journal by document id.
            var models = new List<DocumentModel<IDocument, MongoDocument>>();
            // Each entry pairs a journal with its record number, which tells _createBookOfAccounts
            // which half of a two-part receipt posting to build.
            var journalEntries = new List<RecordJournalEntry>();

            // transactionNumber is shared by all voucher types, while each running number counts
            // one type; for example, a paid invoice with status "paid" followed by a receipt gives
            // SV transaction 1, RV transaction 2 and the receipt's RV transaction 3, with SV
            // running 1 and RV running 1 and 2.
            var transactionNumber = 0;
            var svRunningNumber = 0;
            var rvRunningNumber = 0;
            var pvRunningNumber = 0;
            var uvRunningNumber = 0;

            // System chart entries with codes from 2001 to 9000 inclusive are left out of the
            // lookup list below.
            int nonStockCode = 2001;
            int migrateCode = 9000;

            // Keeps system codes below 2001 or above 9000; for example 1500 and 9001 are kept,
            // while 2001, 2500 and 9000 are dropped. Each kept entry maps a ChartOfAccountId enum
            // value to the company's real account id for the GetId lookups.
            var coas = _systemChartOfAccountHandler
                .FindList(c => c.CompanyId == _currentProfile.Company.Id && (c.SystemCode < nonStockCode || c.SystemCode > migrateCode))
                .Select(x => new COA
                {
                    Id = x.ChartOfAccountId,
                    SystemCode = (ChartOfAccountId)x.SystemCode,
                }).ToList();

            // The stored procedure returns the documents to migrate. They are sorted by
            // JVIssuedDate, then by type (IV, RE, PU, PI, EX, then any other type last), then by
            // serial. Running numbers are handed out in this order, so on the same date an invoice
            // always gets its voucher before a receipt.
            var documents = _context.Database.SqlQuery<AccountingDocument>("MigrateDallaNixDocuments @companyId", new SqlParameter
            {
                ParameterName = "@companyId",
                Value = _currentProfile.Company.Id,
            }).OrderBy(o => o.JVIssuedDate).ThenBy(o => 
                o.DocumentType == DocumentTypes.IV ? 1 : 
                o.DocumentType == DocumentTypes.RE ? 2 : 
                o.DocumentType == DocumentTypes.PU ? 3 : 
                o.DocumentType == DocumentTypes.PI ? 4 : 
                o.DocumentType == DocumentTypes.EX ? 5 : 9
            ).ThenBy(o => o.DocumentSerial).ToList();

            // Each MongoId string is parsed into an ObjectId, so a value that is not a valid
            // ObjectId string makes this line throw before any journal is built.
            var mongoObjectIds = documents.Select(s => new MongoDB.Bson.ObjectId(s.MongoId)).ToList();

            // All MongoDB copies are loaded in one query, so ToModel can pair each SQL row with
            // its copy in memory.
            var mongoDocuments = _mongoHandler.FindDocuments(mongoObjectIds).ToList();

            documents.ForEach(delegate (AccountingDocument document)
            {
                var model = document.ToModel(mongoDocuments);

                // The voucher choice below goes by the type of the paired model, not by the
                // DocumentType column used for sorting.
                var type = model.Current.GetDocumentType();

                // JV is only a starting value; the sole branch that passes this variable sets it
                // to PV first.
                var voucher = DocumentTypes.JV;

                // Stays empty unless a branch reads the document status; an empty string makes
                // _createJournalEntry create an Approved journal.
                string statusString = string.Empty;

                switch (type)
                {
                    // SV
                    case DocumentTypes.IV:

                        // The status is lowercased because _createJournalEntry compares it with
                        // "void" and the paid branch below compares it with "paid".
                        statusString = (model.Current as Invoice).Status.ToString().ToLower();

                        // A void invoice still gets an SV journal, but with Void status, which
                        // _createJournalEntry pairs with a reversing copy whose serial ends in
                        // "-R".
                        if (model.IsInvoiceVoid())
                        {
                            journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.SV, statusString, ref svRunningNumber, ref transactionNumber, 1));
                        }
                        else if (model.IsInvoiceAwaiting())
                        {
                            journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.SV, statusString, ref svRunningNumber, ref transactionNumber, 1));
                        }
                        else if (model.IsInvoicePaid())
                        {
                            // The SV is created only when the status text is exactly "paid"; any
                            // other status that IsInvoicePaid accepts gets only the RV below.
                            if (statusString == "paid")
                            {
                                // Create SV
                                journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.SV, statusString, ref svRunningNumber, ref transactionNumber, 1));
                            }

                            // Create RV
                            journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.RV, statusString, ref rvRunningNumber, ref transactionNumber, 1));
                        }

                        break;

                    case DocumentTypes.RE:
                        // Receipts are skipped entirely when they are single or refer to a void
                        // invoice, yet the model is still added to models.
                        statusString = (model.Current as Receipt).Status.ToString().ToLower();

                        // The three branches inside all create RV vouchers; only the
                        // paid-reference branch creates two, with record numbers 1 and 2.
                        if (!model.IsReceiptSingle() && !model.IsReceiptRefInvoiceVoid())
                        {
                            // A void receipt gets Void journals, so its RV is again followed by a
                            // "-R" reversal from _createJournalEntry.
                            if (model.IsReceiptVoidRefInvoice())
                            {
                                // Create RV 1/2 Reverse Invoice Receipt
                                journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.RV, statusString, ref rvRunningNumber, ref transactionNumber, 1));
                            }
                            else if (model.IsReceiptPaidRefInvoice())
                            {
                                // Create RV 2/2 Receiving Receipt
                                journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.RV, statusString, ref rvRunningNumber, ref transactionNumber, 1));

                                // Create RV 2/2 Paid Invoice Receipt
                                journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.RV, statusString, ref rvRunningNumber, ref transactionNumber, 2));
                            }
                            else
                            {
                                // Create RV
                                journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.RV, statusString, ref rvRunningNumber, ref transactionNumber, 1));
                            }
                        }

                        // For the paid-reference case, record 1 books the receiving side and
                        // record 2 the payment side in _createBookOfAccounts.
                        break;

                    // PO
                    case DocumentTypes.PU:
                        // The two paid branches leave statusString empty, so their PV journals are
                        // always Approved, whatever the order's status.
                        if (model.IsPurchaseOrderPaidWithCompanyVat(_currentProfile.Company))
                        {
                            // Create PV
                            journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.PV, statusString, ref pvRunningNumber, ref transactionNumber, 1));
                        }
                        else if (model.IsPurchaseOrderPaidWithCompanyNonVat(_currentProfile.Company))
                        {
                            // Create PV
                            journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.PV, statusString, ref pvRunningNumber, ref transactionNumber, 1));
                        }
                        else
                        {
                            // Only this fallback reads the purchase order status, so a void order
                            // here yields a Void PV and its "-R" reversal.
                            statusString = (model.Current as PurchaseOrder).Status.ToString().ToLower();
                            voucher = DocumentTypes.PV;

                            // Create PV
                            journalEntries.AddRange(_createJournalEntry(model, voucher, statusString, ref pvRunningNumber, ref transactionNumber, 1));
                        }

                        break;
                    case DocumentTypes.PI:
                        // The purchase status decides Void versus Approved for both the UV and PV
                        // journals built below.
                        statusString = (model.Current as Purchase).Status.ToString().ToLower();

                        // Paid purchases, with or without a purchase order reference, get a UV and
                        // then a PV; all other purchases, including void ones, get only a UV.
                        if (model.IsPurchasePaidWithRefPO() || model.IsPurchasePaidNonRef())
                        {
                            // Create UV
                            journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.UV, statusString, ref uvRunningNumber, ref transactionNumber, 1));

                            // Create PV
                            journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.PV, statusString, ref pvRunningNumber, ref transactionNumber, 1));
                        }
                        else
                        {
                            // Create UV
                            journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.UV, statusString, ref uvRunningNumber, ref transactionNumber, 1));
                        }

                        break;
                    case DocumentTypes.EX:
                        // Expenses always get both a UV and a PV whatever their status;
                        // _createBookOfAccounts later books lines only for expenses that are not
                        // paid.
                        statusString = (model.Current as ExpenseList).Status.ToString().ToLower();

                        // Create UV
                        journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.UV, statusString, ref uvRunningNumber, ref transactionNumber, 1));

                        // Create PV
                        journalEntries.AddRange(_createJournalEntry(model, DocumentTypes.PV, statusString, ref pvRunningNumber, ref transactionNumber, 1));

                        break;
                }

                // Added after the switch so that documents producing no journal are still in
                // models.
                models.Add(model);
            });

            // Journals are saved before the ledger step because each ledger line copies
            // journal.Id.
            _journalHandler.Save(CreateUpdateMode.Added, journalEntries.Select(s => s.JournalEntry).ToArray());

            // The list of ledger lines this returns is not used here.
            _createBookOfAccounts(models, journalEntries, coas);

            return true;
        }

        /// <summary>
        /// Builds one journal for a document and voucher type, plus a reversing copy when the
        /// status is void. It advances the caller's running number by one and the shared
        /// transaction number by one per journal returned. Returns one or two entries, all with the
        /// given record number.
        /// </summary>
        private List<RecordJournalEntry> _createJournalEntry(DocumentModel<IDocument, MongoDocument> model, DocumentTypes voucher, string statusString, ref int runningNumber, ref int transactionNumber, int record = 1)
        {
            // One timestamp serves as created and modified time and supplies the year in the
            // serial.
            var now = DateTime.Now;

            var result = new List<RecordJournalEntry>();

            // Local copies of the ref counters are incremented below and written back only at the
            // end.
            var runningn = runningNumber;
            var trans = transactionNumber;

            var documentType = string.Empty;

            var docType = model.Current.GetDocumentType();
            string description = string.Empty;
            string descriptionForeign = string.Empty;
            // A null contact name becomes an empty string so descriptions and the reference never
            // carry null.
            string reference = (model.CurrentJson as BaseMongoDocument).ContactName ?? string.Empty;
            string documentSerial = (model.CurrentJson as BaseMongoDocument).DocumentSerial;
            // Only a case-insensitive "void" gives Void; every other status text, including empty,
            // gives Approved.
            var status = statusString.ToLower() == "void" ? JournalEntryStatus.Void : JournalEntryStatus.Approved;

            switch (voucher)
            {
                // SV and RV descriptions come from the migration resources in Thai for Description
                // and English for DescriptionForeign, filled with the document serial and the
                // contact name.
                case DocumentTypes.SV:
                    documentType = "SV";
                    description = string.Format(Resources.LblMigration
                                                              .ResourceManager
                                                              .TranslateResource(
                                                                  "SVMainDescription",
                                                                  CultureType.Th), documentSerial, reference);
                    descriptionForeign = string.Format(Resources.LblMigration
                                                              .ResourceManager
                                                              .TranslateResource(
                                                                  "SVMainDescription",
                                                                  CultureType.En), documentSerial, reference);

                    break;
                case DocumentTypes.RV:
                    documentType = "RV";
                    description = string.Format(Resources.LblMigration
                                                              .ResourceManager
                                                              .TranslateResource(
                                                                  "RVMainDescription",
                                                                  CultureType.Th), documentSerial, reference);
                    descriptionForeign = string.Format(Resources.LblMigration
                                                              .ResourceManager
                                                              .TranslateResource(
                                                                  "RVMainDescription",
                                                                  CultureType.En), documentSerial, reference);

                    // Receipts that refer to invoices get their invoice serials appended to both
                    // descriptions.
                    if (model.Current.GetDocumentType() == DocumentTypes.RE && model.Current.DocumentReferences.Count() > 0)
                    {
                        if (model.Current.DocumentReferences.Select(s => s.ReferenceDocumentType).Contains(DocumentTypes.IV))
                        {
                            // Only IV references are listed; for two invoices with serials A and B
                            // the suffix is " Ref: A, B".
                            var refs = string.Join(", ",  model.Current.DocumentReferences.Where(c => c.ReferenceDocumentType == DocumentTypes.IV).Select(s => s.ReferenceDocumentSerial).ToArray());

                            description += string.Format(" Ref: {0}", refs);
                            descriptionForeign += string.Format(" Ref: {0}", refs);
                        }
                    }

                    break;
                case DocumentTypes.UV:
                    documentType = "UV";

                    // UV and PV descriptions come from extension methods on the model rather than
                    // from the resource keys used above.
                    model.GetPurchaseVoucherDescription(out description, out descriptionForeign);

                    break;
                case DocumentTypes.PV:
                    documentType = "PV";

                    model.GetPaymentVoucherDescription(out description, out descriptionForeign);

                    break;
                default:
                    // Every call in this class passes SV, RV, UV or PV, so this branch is not
                    // reached from here.
                    documentType = "JV";
                    break;
            }

            // ContactId and ContactName come from the MongoDB copy, while dates, id and serial
            // come from the SQL document.
            var journal = new JournalEntry
            {
                ContactId = (model.CurrentJson as BaseMongoDocument).ContactId,
                ContactName = (model.CurrentJson as BaseMongoDocument).ContactName,
                CompanyId = _currentProfile.Company.Id,
                ModifiedOn = now,
                CreatedOn = now,
                DocumentDate = model.Current.PublishedOn,
                ApprovedOn = model.Current.PublishedOn,
                DocumentSerial = documentType + now.Year.ToString("0000") + (++runningn).ToString("000000"),
                CreatedBy = _currentProfile.User.Id,
                ModifiedBy = _currentProfile.User.Id,
                ApprovedBy = _currentProfile.User.Id,
                DocumentType = voucher,
                Status = status,
                RunningNumberType = RunningNumberType.System,
                IsSystemDocument = true,
                Description = description,
                DescriptionForeign = descriptionForeign,
                ReferenceId = model.Current.Id,
                ReferenceDocumentType = docType,
                Reference = model.Current.DocumentSerial,
                TransactionNo = ++trans,
            };

            // The record number travels with the journal so _createBookOfAccounts can tell the two
            // halves of a paid receipt apart.
            result.Add(new RecordJournalEntry(record, journal));

            // A void status adds a second journal that _createBookOfAccounts books with debits and
            // credits swapped.
            if (journal.Status == JournalEntryStatus.Void)
            {
                JournalEntry void_journal = new JournalEntry();
                // The copy starts with every property of the first journal, including its serial
                // and transaction number.
                PropertyCopier<JournalEntry, JournalEntry>.Copy(journal, void_journal);

                // The "-R" suffix is what _createBookOfAccounts checks to decide that a journal is
                // the reversal.
                void_journal.DocumentSerial = void_journal.DocumentSerial + "-R";
                void_journal.Status = JournalEntryStatus.Void;
                // The reversal takes the next transaction number but no running number; for SV
                // running 5 and transaction 9 the pair is serial ending 000005 with transaction 9,
                // and the same serial plus "-R" with transaction 10.
                void_journal.TransactionNo = ++trans;

                result.Add(new RecordJournalEntry(record, void_journal));
            }

            // Writing back here is what lets the next call continue the sequences.
            runningNumber = runningn;
            transactionNumber = trans;

            return result;
        }

        /// <summary>
        /// Builds ledger lines for every saved journal, in list order, and inserts them all into
        /// MongoDB. For each journal it resets the shared _boaService line list and picks entries
        /// by document type, status, VAT registration of the company and voucher type. It then
        /// closes a gap of exactly 0.01, normalises every line and updates running balances that
        /// carry across journals. Returns every line inserted.
        /// </summary>
        private List<BookOfAccount> _createBookOfAccounts(List<DocumentModel<IDocument, MongoDocument>> models, List<RecordJournalEntry> journalEntries, List<COA> coas)
        {
            // Holds the company's non-deleted accounts by id; every account booked below must be
            // in it, or the lookups further down throw KeyNotFoundException.
            var allChartOfAccounts = _coaHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete).ToDictionary((a) => a.Id, (a) => a);

            // Running balance per account id, shared across all journals, so later lines continue
            // the totals of earlier ones.
            var balances = new Dictionary<long, decimal> { };

            var allBooks = new List<BookOfAccount>() { };
            
            journalEntries.ForEach(delegate (RecordJournalEntry row)
            {
                var journal = row.JournalEntry;

                var record = row.Record;

                // Cleared for each journal so one journal's lines never mix with another's.
                _boaService.BookOfAccount = new List<BookOfAccount>() { };

                // Finds the document through ReferenceId, which _createJournalEntry set to the
                // document's id.
                var model = models.Where(c => c.Current.Id == journal.ReferenceId).FirstOrDefault();
                // Compares the first two characters of ReverseString's result with "R-"; reversal
                // journals from _createJournalEntry have "-R" appended to their serial.
                var isReverseSerial = journal.DocumentSerial.ReverseString().Substring(0, 2) == "R-";

                var type = model.Current.GetDocumentType();
                // The financial action of the document type chooses the revenue accounts in
                // _getRevenues and is passed to GetIdByPaymentMethod.
                var financialAcitons = type.GetFinancialAction();

                // Revenue amounts grouped by account; they are computed for every document type,
                // but only invoices book them.
                var revenues = _getRevenues(model, coas, financialAcitons).ToList();

                // Used only in the rounding check below, which requires at least one revenue
                // account for its first branch.
                var revenueChartOfAccounts = revenues.Select((p) => p.Key).ToList();

                switch (type)
                {
                    // SV

                    case DocumentTypes.IV:
                        // An awaiting invoice debits FA02001 by the full Value and credits
                        // revenues plus any VAT; for Value 107, VAT 7 and revenue 100 the sides
                        // are 107 and 107.
                        if (model.IsInvoiceAwaiting())
                        {
                            // Debit
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA02001), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit SV
                            revenues.ForEach((p) => _boaService.AddCredit(null, p.Key, p.Value, journal.Description, journal.DescriptionForeign));

                            // No VAT line is booked for zero VAT, so a VAT-free invoice has only
                            // the debit and the revenue credits.
                            if (model.Current.VATValue.Value > decimal.Zero)
                            {
                                _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA02004), model.Current.VATValue.Value, journal.Description, journal.DescriptionForeign);
                            }
                        }
                        else if (model.IsInvoicePaid() && journal.DocumentType == DocumentTypes.SV)
                        {
                            // Debit SV
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA02001), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit SV
                            revenues.ForEach((p) => _boaService.AddCredit(null, p.Key, p.Value, journal.Description, journal.DescriptionForeign));

                            // The SV of a paid invoice books the same entries as an awaiting
                            // invoice; its RV is handled by the next branch.
                            if (model.Current.VATValue.Value > decimal.Zero)
                            {
                                _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA02004), model.Current.VATValue.Value, journal.Description, journal.DescriptionForeign);
                            }
                        }
                        else if (model.IsInvoicePaid() && journal.DocumentType == DocumentTypes.RV)
                        {
                            // The RV debits the amount collected to the account for the payment
                            // method, plus withholding and charge, and credits FA02001 by the full
                            // Value; for Value 107, Collected 104 and PaymentWithHeld 3 both sides
                            // are 107.
                            var invoice = (model.Current as IPayableDocument);
                            var methodPayment = invoice.MethodPayment.Value;

                            _boaService.AddDebit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), invoice.Collected, journal.Description, journal.DescriptionForeign);

                            if (invoice.PaymentWithHeld > decimal.Zero)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA02006), invoice.PaymentWithHeld, journal.Description, journal.DescriptionForeign);
                            }

                            if (invoice.Charge.HasValue && invoice.Charge.Value > decimal.Zero)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA05001), invoice.Charge.Value, journal.Description, journal.DescriptionForeign);
                            }

                            // Credit RV
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA02001), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // For card payments with a charge, the charge is also credited to
                            // FA1003 against the FA05001 debit above.
                            if (methodPayment == PaymentMethod.Creditcard && invoice.Charge.HasValue && invoice.Charge.Value > decimal.Zero)
                            {
                                _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA1003), invoice.Charge.Value, journal.Description, journal.DescriptionForeign);
                            }
                        }
                        else if (model.IsInvoiceVoid() && !isReverseSerial)
                        {
                            // Debit SV
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA02001), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit Void                            
                            revenues.ForEach((p) => _boaService.AddCredit(null, p.Key, p.Value, journal.Description, journal.DescriptionForeign));

                            // The original of a void invoice books the same entries as a normal
                            // SV, and the "-R" reversal below cancels them.
                            if (model.Current.VATValue.Value > decimal.Zero)
                            {
                                _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA02004), model.Current.VATValue.Value, journal.Description, journal.DescriptionForeign);
                            }
                        }
                        else if (model.IsInvoiceVoid() && isReverseSerial)
                        {
                            // Debit Void
                            revenues.ForEach((p) => _boaService.AddDebit(null, p.Key, p.Value, journal.Description, journal.DescriptionForeign));

                            // The reversal moves revenues and VAT to the debit side and FA02001 to
                            // the credit side.
                            if (model.Current.VATValue.Value > decimal.Zero)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA02004), model.Current.VATValue.Value, journal.Description, journal.DescriptionForeign);
                            }

                            // Credit SV
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA02001), model.Current.Value, journal.Description, journal.DescriptionForeign);
                        }

                        break;

                    case DocumentTypes.RE:
                        // Receipts that refer to an invoice move Value between FA08001 and
                        // FA02001. Awaiting receipts and record 1 of a paid receipt debit FA08001
                        // and credit FA02001. A void receipt books that pair on its original
                        // journal and the swapped pair on its "-R" reversal.
                        if (model.IsReceiptAwaitingRefInvoice())
                        {
                            // Debit RV
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA08001), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit RV
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA02001), model.Current.Value, journal.Description, journal.DescriptionForeign);
                        }
                        else if (model.IsReceiptPaidRefInvoice() && record == 1)
                        {
                            // Debit RV
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA08001), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit RV
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA02001), model.Current.Value, journal.Description, journal.DescriptionForeign);
                        }
                        else if (model.IsReceiptPaidRefInvoice() && record == 2)
                        {
                            // Record 2 of a paid receipt books the payment: the amount collected,
                            // withholding and charge are debited, and FA08001 is credited by the
                            // full Value.
                            var receipt = (model.Current as IPayableDocument);
                            var methodPayment = receipt.MethodPayment.Value;

                            _boaService.AddDebit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), receipt.Collected, journal.Description, journal.DescriptionForeign);

                            if (receipt.PaymentWithHeld > decimal.Zero)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA02006), receipt.PaymentWithHeld, journal.Description, journal.DescriptionForeign);
                            }

                            if (receipt.Charge.HasValue && receipt.Charge.Value > decimal.Zero)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA05001), receipt.Charge.Value, journal.Description, journal.DescriptionForeign);
                            }

                            // Credit RV
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA08001), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // For card payments with a charge, the charge is also credited to
                            // FA1003.
                            if (methodPayment == PaymentMethod.Creditcard && receipt.Charge.HasValue && receipt.Charge.Value > decimal.Zero)
                            {
                                _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA1003), receipt.Charge.Value, journal.Description, journal.DescriptionForeign);
                            }
                        }
                        else if (model.IsReceiptVoidRefInvoice() && !isReverseSerial)
                        {
                            // Debit RV
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA08001), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit RV
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA02001), model.Current.Value, journal.Description, journal.DescriptionForeign);
                        }
                        else if (model.IsReceiptVoidRefInvoice() && isReverseSerial)
                        {
                            // Debit RV
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA02001), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit RV
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA08001), model.Current.Value, journal.Description, journal.DescriptionForeign);
                        }

                        break;

                    // PO
                    case DocumentTypes.PU:
                        // A paid purchase order of a VAT-registered company debits FA100001 by
                        // Value minus VAT and FA03001 by the VAT; the credit side depends on the
                        // charge and the payment method.
                        if (model.IsPurchaseOrderPaidWithCompanyVat(_currentProfile.Company))
                        {
                            var paidDocument = (model.Current as IPayableDocument);
                            var methodPayment = paidDocument.MethodPayment.Value;

                            // For Value 107 and VAT 7 the FA100001 debit is 100.
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA100001), (model.Current.Value - model.Current.VATValue.Value), journal.Description, journal.DescriptionForeign);

                            if (model.Current.VATValue.HasValue)
                            {
                                if (model.Current.VATValue.Value > decimal.Zero)
                                {
                                    _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA03001), model.Current.VATValue.Value, journal.Description, journal.DescriptionForeign);
                                }

                            }

                            // A positive charge is debited to FA05001 here, and the next block
                            // credits it back.
                            if (paidDocument.Charge.HasValue && paidDocument.Charge.Value > 0)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA05001), paidDocument.Charge.Value, journal.Description, journal.DescriptionForeign);
                            }

                            // With a charge, a DebitNoteDeposit credits the full Collected to the
                            // payment method account; other methods split it into Collected minus
                            // Charge and Charge on FA1003. For Collected 110 and Charge 3 that
                            // gives 107 and 3.
                            if (paidDocument.Charge.HasValue && paidDocument.Charge.Value > 0)
                            {
                                if (methodPayment == PaymentMethod.DebitNoteDeposit)
                                {
                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), paidDocument.Collected, journal.Description, journal.DescriptionForeign);
                                }
                                else
                                {
                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), (paidDocument.Collected - paidDocument.Charge.Value), journal.Description, journal.DescriptionForeign);

                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA1003), paidDocument.Charge.Value, journal.Description, journal.DescriptionForeign);
                                }
                            }
                            else
                            {
                                // Credit PV
                                _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), paidDocument.Collected, journal.Description, journal.DescriptionForeign);
                            }

                            // Withholding is credited to FA03004 in addition to the credits above.
                            if (paidDocument.PaymentWithHeld > decimal.Zero)
                            {
                                _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03004), paidDocument.PaymentWithHeld, journal.Description, journal.DescriptionForeign);
                            }
                        }
                        else if (model.IsPurchaseOrderPaidWithCompanyNonVat(_currentProfile.Company))
                        {
                            // Without company VAT the whole Value is debited to FA100001 and no
                            // VAT line is booked; charge and withholding follow the same rules as
                            // above.
                            var paidDocument = (model.Current as IPayableDocument);
                            var methodPayment = paidDocument.MethodPayment.Value;

                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA100001), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            if (paidDocument.Charge.HasValue && paidDocument.Charge.Value > 0)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA05001), paidDocument.Charge.Value, journal.Description, journal.DescriptionForeign);
                            }

                            if (paidDocument.Charge.HasValue && paidDocument.Charge.Value > 0)
                            {
                                if (methodPayment == PaymentMethod.DebitNoteDeposit)
                                {
                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), paidDocument.Collected, journal.Description, journal.DescriptionForeign);
                                }
                                else
                                {
                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), (paidDocument.Collected - paidDocument.Charge.Value), journal.Description, journal.DescriptionForeign);

                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA1003), paidDocument.Charge.Value, journal.Description, journal.DescriptionForeign);
                                }
                            }
                            else
                            {
                                // Credit PV
                                _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), paidDocument.Collected, journal.Description, journal.DescriptionForeign);
                            }

                            if (paidDocument.PaymentWithHeld > decimal.Zero)
                            {
                                _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03004), paidDocument.PaymentWithHeld, journal.Description, journal.DescriptionForeign);
                            }
                        }

                        break;

                    case DocumentTypes.PI:
                        // Purchases book between FA10002, FA03001 and FA03002. Void, paid UV and
                        // awaiting purchases debit FA10002 (net of VAT for VAT-registered
                        // companies) plus VAT on FA03001, and credit FA03002 by Value. Reversals
                        // swap the sides, and paid PV journals clear FA03002 against the payment.
                        if (model.IsPurchaseVoidWithCompanyVat(_currentProfile.Company) && !isReverseSerial)
                        {
                            // Debit PU
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA10002), (model.Current.Value - model.Current.VATValue.Value), journal.Description, journal.DescriptionForeign);

                            // For Value 107 and VAT 7 the lines are 100 on FA10002, 7 on FA03001
                            // and 107 on FA03002.
                            if (model.Current.VATValue.Value > decimal.Zero)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA03001), model.Current.VATValue.Value, journal.Description, journal.DescriptionForeign);
                            }

                            // Credit PU
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03002), model.Current.Value, journal.Description, journal.DescriptionForeign);
                        }
                        else if (model.IsPurchaseVoidWithCompanyNonVat(_currentProfile.Company) && !isReverseSerial)
                        {
                            // Debit PU
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA10002), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit PU
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03002), model.Current.Value, journal.Description, journal.DescriptionForeign);
                        }
                        else if (model.IsPurchaseVoidWithCompanyVat(_currentProfile.Company) && isReverseSerial)
                        {
                            // Debit PU
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA03002), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit PU
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA10002), (model.Current.Value - model.Current.VATValue.Value), journal.Description, journal.DescriptionForeign);

                            // The reversal of a void purchase of a VAT-registered company credits
                            // FA10002 net and FA03001 with the VAT against a full FA03002 debit.
                            if (model.Current.VATValue.Value > decimal.Zero)
                            {
                                _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03001), model.Current.VATValue.Value, journal.Description, journal.DescriptionForeign);
                            }
                        }
                        else if (model.IsPurchaseVoidWithCompanyNonVat(_currentProfile.Company) && isReverseSerial)
                        {
                            // Debit PU
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA03002), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit PU
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA10002), model.Current.Value, journal.Description, journal.DescriptionForeign);
                        }
                        else if ((model.IsPurchasePaidNonRefWithCompanyVat(_currentProfile.Company) || model.IsPurchasePaidWithRefPOWithCompanyVat(_currentProfile.Company)) && journal.DocumentType == DocumentTypes.UV)
                        {
                            // Debit UV
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA10002), (model.Current.Value - model.Current.VATValue.Value), journal.Description, journal.DescriptionForeign);

                            // The UV of a paid purchase uses the same entries as a void original,
                            // without reversal.
                            if (model.Current.VATValue.Value > decimal.Zero)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA03001), model.Current.VATValue.Value, journal.Description, journal.DescriptionForeign);
                            }

                            // Credit UV
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03002), model.Current.Value, journal.Description, journal.DescriptionForeign);
                        }
                        else if ((model.IsPurchasePaidNonRefWithCompanyNonVat(_currentProfile.Company) || model.IsPurchasePaidWithRefPOWithCompanyNonVat(_currentProfile.Company)) && journal.DocumentType == DocumentTypes.UV)
                        {
                            // Debit UV
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA10002), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit UV
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03002), model.Current.Value, journal.Description, journal.DescriptionForeign);
                        }
                        else if ((model.IsPurchasePaidNonRefWithCompanyVat(_currentProfile.Company) || model.IsPurchasePaidWithRefPOWithCompanyVat(_currentProfile.Company)) && journal.DocumentType == DocumentTypes.PV)
                        {
                            // The PV of a paid purchase debits FA03002 by Value and any charge on
                            // FA05001, then credits the payment.
                            var paidDocument = (model.Current as IPayableDocument);
                            var methodPayment = paidDocument.MethodPayment.Value;

                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA03002), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            if (paidDocument.Charge.HasValue && paidDocument.Charge.Value > 0)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA05001), paidDocument.Charge.Value, journal.Description, journal.DescriptionForeign);
                            }

                            if (paidDocument.Charge.HasValue && paidDocument.Charge.Value > 0)
                            {
                                // With a charge, card payments put the charge on FA03003,
                                // DebitNoteDeposit credits the full Collected, and other methods
                                // put the charge on FA1003.
                                if (methodPayment == PaymentMethod.Creditcard)
                                {
                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), (paidDocument.Collected - paidDocument.Charge.Value), journal.Description, journal.DescriptionForeign);

                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03003), paidDocument.Charge.Value, journal.Description, journal.DescriptionForeign);
                                }
                                else if (methodPayment == PaymentMethod.DebitNoteDeposit)
                                {
                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), paidDocument.Collected, journal.Description, journal.DescriptionForeign);
                                }
                                else
                                {
                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), (paidDocument.Collected - paidDocument.Charge.Value), journal.Description, journal.DescriptionForeign);

                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA1003), paidDocument.Charge.Value, journal.Description, journal.DescriptionForeign);
                                }
                            }
                            else
                            {
                                // Credit PV
                                _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), paidDocument.Collected, journal.Description, journal.DescriptionForeign);

                            }

                            // Withholding is credited to FA03004.
                            if (paidDocument.PaymentWithHeld > decimal.Zero)
                            {
                                _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03004), paidDocument.PaymentWithHeld, journal.Description, journal.DescriptionForeign);
                            }
                        }
                        else if ((model.IsPurchasePaidNonRefWithCompanyNonVat(_currentProfile.Company) || model.IsPurchasePaidWithRefPOWithCompanyNonVat(_currentProfile.Company)) && journal.DocumentType == DocumentTypes.PV)
                        {
                            // Same as the PV above for a company without VAT registration; both
                            // book a full Value debit on FA03002.
                            var paidDocument = (model.Current as IPayableDocument);
                            var methodPayment = paidDocument.MethodPayment.Value;

                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA03002), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            if (paidDocument.Charge.HasValue && paidDocument.Charge.Value > 0)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA05001), paidDocument.Charge.Value, journal.Description, journal.DescriptionForeign);
                            }

                            if (paidDocument.Charge.HasValue && paidDocument.Charge.Value > 0)
                            {
                                if (methodPayment == PaymentMethod.Creditcard)
                                {
                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), (paidDocument.Collected - paidDocument.Charge.Value), journal.Description, journal.DescriptionForeign);

                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03003), paidDocument.Charge.Value, journal.Description, journal.DescriptionForeign);
                                }
                                else if (methodPayment == PaymentMethod.DebitNoteDeposit)
                                {
                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), paidDocument.Collected, journal.Description, journal.DescriptionForeign);
                                }
                                else
                                {
                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), (paidDocument.Collected - paidDocument.Charge.Value), journal.Description, journal.DescriptionForeign);

                                    // Credit PV
                                    _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA1003), paidDocument.Charge.Value, journal.Description, journal.DescriptionForeign);
                                }
                            }
                            else
                            {
                                // Credit PV
                                _boaService.AddCredit(null, coas.GetIdByPaymentMethod(methodPayment, financialAcitons), paidDocument.Collected, journal.Description, journal.DescriptionForeign);
                            }

                            if (paidDocument.PaymentWithHeld > decimal.Zero)
                            {
                                _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03004), paidDocument.PaymentWithHeld, journal.Description, journal.DescriptionForeign);
                            }
                        }
                        else if (model.IsPurchaseAwaitingNonRefWithCompanyVat(_currentProfile.Company) ||
                                  model.IsPurchaseAwaitingWithRefPOWithCompanyVat(_currentProfile.Company))
                        {
                            // Debit UV
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA10002), (model.Current.Value - model.Current.VATValue.Value), journal.Description, journal.DescriptionForeign);

                            // Awaiting purchases of a VAT-registered company book like the UV of a
                            // paid one.
                            if (model.Current.VATValue.Value > decimal.Zero)
                            {
                                _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA03001), model.Current.VATValue.Value, journal.Description, journal.DescriptionForeign);
                            }

                            // Credit UV
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03002), model.Current.Value, journal.Description, journal.DescriptionForeign);

                        }
                        else if (model.IsPurchaseAwaitingNonRefWithCompanyNonVat(_currentProfile.Company) ||
                                  model.IsPurchaseAwaitingWithRefPOWithCompanyNonVat(_currentProfile.Company))
                        {
                            // Debit UV
                            _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA10002), model.Current.Value, journal.Description, journal.DescriptionForeign);

                            // Credit UV
                            _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03002), model.Current.Value, journal.Description, journal.DescriptionForeign);
                        }

                        break;

                    case DocumentTypes.EX:
                        // Expense lines come from _getExpenses, grouped by the debit and credit
                        // account ids set on the product items.
                        if (model.IsExpense())
                        {
                            // Paid expenses get journals from CreateJournalEntries but no ledger
                            // lines at all.
                            if (model.Current.StatusInt != (int)ExpenseStatus.Paid)
                            {
                                if (model.IsExpenseWithCompanyVat(_currentProfile.Company) && journal.DocumentType == DocumentTypes.UV)
                                {
                                    // Each debit group has its share of the document VAT
                                    // subtracted, in proportion to its amount and rounded to the
                                    // cent; the last group takes what is left, so the VAT is
                                    // removed once in total.
                                    var expenseDebits = _getExpenses(model, coas, FinancialTransactionType.Debit).ToList();
                                    var expenseDebitTotal = expenseDebits.Sum(s => s.Value);
                                    var vatLeft = model.Current.VATValue.Value;
                                    for (var i = 0; i < expenseDebits.Count; i++)
                                    {
                                        // For VAT 7 and debit groups A 100 and B 50 (total 150),
                                        // A's share is 7 × 100 / 150 = 4.666…, rounded to 4.67,
                                        // leaving 2.33 for B; the lines are 95.33 and 47.67.
                                        var vatShare = (i == expenseDebits.Count - 1 || expenseDebitTotal == decimal.Zero) ? vatLeft : (model.Current.VATValue.Value * expenseDebits[i].Value / expenseDebitTotal).ToRounding(2);
                                        // Tracking what is left lets the last group take the
                                        // rounding remainder, so the shares always add up to the
                                        // full VAT.
                                        vatLeft -= vatShare;
                                        _boaService.AddDebit(null, expenseDebits[i].Key, expenseDebits[i].Value - vatShare, string.Empty, string.Empty);
                                    }

                                    // The VAT goes to FA03001 as one debit, balancing what was
                                    // taken from the groups.
                                    if (model.Current.VATValue.Value > decimal.Zero)
                                    {
                                        _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA03001), model.Current.VATValue.Value, journal.Description, journal.DescriptionForeign);
                                    }

                                    // Credit groups are booked in full on their own accounts, with
                                    // empty descriptions.
                                    _getExpenses(model, coas, FinancialTransactionType.Credit).ToList().ForEach((p) => _boaService.AddCredit(null, p.Key, p.Value, string.Empty, string.Empty));
                                }
                                else if (model.IsExpenseWithCompanyVat(_currentProfile.Company) && journal.DocumentType == DocumentTypes.PV)
                                {
                                    // On the PV, each debit group amount is debited to FA08002 and
                                    // each credit group amount is credited to FA03003.
                                    _getExpenses(model, coas, FinancialTransactionType.Debit).ToList().ForEach((p) => _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA08002), p.Value, string.Empty, string.Empty));

                                    _getExpenses(model, coas, FinancialTransactionType.Credit).ToList().ForEach((p) => _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03003), p.Value, journal.Description, journal.DescriptionForeign));
                                }
                                else if (model.IsExpenseWithCompanyNonVat(_currentProfile.Company) && journal.DocumentType == DocumentTypes.UV)
                                {
                                    // Without company VAT the groups are booked unchanged on their
                                    // own accounts.
                                    _getExpenses(model, coas, FinancialTransactionType.Debit).ToList().ForEach((p) => _boaService.AddDebit(null, p.Key, p.Value, string.Empty, string.Empty));

                                    _getExpenses(model, coas, FinancialTransactionType.Credit).ToList().ForEach((p) => _boaService.AddCredit(null, p.Key, p.Value, string.Empty, string.Empty));
                                }
                                else if (model.IsExpenseWithCompanyNonVat(_currentProfile.Company) && journal.DocumentType == DocumentTypes.PV)
                                {
                                    _getExpenses(model, coas, FinancialTransactionType.Debit).ToList().ForEach((p) => _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA08002), p.Value, string.Empty, string.Empty));

                                    _getExpenses(model, coas, FinancialTransactionType.Credit).ToList().ForEach((p) => _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA03003), p.Value, journal.Description, journal.DescriptionForeign));
                                }
                            }
                        }

                        break;
                }

                // Each side is rounded before subtracting; for debits of 107.00 and credits of
                // 106.99 the result is 0.01.
                var BalanceAmount = (_boaService.BookOfAccount.Where(c => c.DebitCredit == FinancialTransactionType.Debit).Sum(s => s.Value)).ToRounding(2) - (_boaService.BookOfAccount.Where(c => c.DebitCredit == FinancialTransactionType.Credit).Sum(s => s.Value)).ToRounding(2);

                // Only a gap of exactly 0.01 either way is closed, through FA06001; gaps of 0.02
                // or more stay as they are.
                if (Math.Abs(BalanceAmount) == 0.01M && _boaService.BookOfAccount.Count() > 0 && revenueChartOfAccounts.Count() > 0 && model.Current.GetDocumentType().GetFinancialAction() == FinancialActions.Increase)
                {
                    // More debit than credit adds a credit line, and the reverse adds a debit
                    // line.
                    if (BalanceAmount > decimal.Zero)
                    {
                        _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA06001), Math.Abs(BalanceAmount), journal.Description, journal.DescriptionForeign);
                    }
                    else
                    {
                        _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA06001), Math.Abs(BalanceAmount), journal.Description, journal.DescriptionForeign);
                    }
                }
                else if (Math.Abs(BalanceAmount) == 0.01M)
                {
                    if (BalanceAmount > decimal.Zero)
                    {
                        _boaService.AddCredit(null, coas.GetId(ChartOfAccountId.FA06001), Math.Abs(BalanceAmount), journal.Description, journal.DescriptionForeign);
                    }
                    else
                    {
                        _boaService.AddDebit(null, coas.GetId(ChartOfAccountId.FA06001), Math.Abs(BalanceAmount), journal.Description, journal.DescriptionForeign);
                    }
                }

                // Lines are sorted by the service's RowNumber and then renumbered from 0 within
                // the journal.
                var lines = _boaService.BookOfAccount.OrderBy(b => b.RowNumber).ToList();
                var rowNumber = 0;

                foreach (var line in lines)
                {
                    var book = line;
                    
                    // Both the original and the "-R" reversal of a void document get the void text
                    // appended to each description.
                    if (journal.Status == JournalEntryStatus.Void)
                    {
                        book.Description += string.Format(" {0}", Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("VoidDescription", CultureType.Th));
                        book.DescriptionForeign += string.Format(" {0}", Dallanix.Data.Resources.LblGeneralLedger.ResourceManager.TranslateResource("VoidDescription", CultureType.En));
                    }

                    // A negative amount switches sides; a credit of -5 becomes a debit of 5.
                    if (book.Value < decimal.Zero)
                    {
                        book.DebitCredit = book.DebitCredit == FinancialTransactionType.Debit ? FinancialTransactionType.Credit : FinancialTransactionType.Debit;
                        book.Value = Math.Abs(book.Value);
                    }

                    book.CompanyId = _currentProfile.Company.Id;
                    book.CreatedOn = journal.CreatedOn;
                    book.ModifiedOn = journal.ModifiedOn;

                    // Empty foreign descriptions take the local one; the expense lines have both
                    // empty, so they stay empty.
                    if (string.IsNullOrEmpty(book.DescriptionForeign))
                        book.DescriptionForeign = book.Description;

                    // PostedDate and ApprovedOn use the status the service gave the line; both are
                    // set before the journal's status overwrites it a few lines below.
                    book.PostedDate = (book.BookOfAccountStatus == BookOfAccountStatus.Open) ? null : (DateTime?)journal.DocumentDate;
                    book.ApprovedOn = (book.BookOfAccountStatus == BookOfAccountStatus.Open) ? null : journal.ApprovedOn;
                    book.JournalEntryId = journal.Id;
                    // Looks the account up among the company's non-deleted accounts; an id not
                    // there throws.
                    book.ChartOfAccountId = allChartOfAccounts[book.ChartOfAccountId].Id;
                    book.RowNumber = rowNumber++;
                    // Converts the journal status to a ledger status by its numeric value.
                    book.BookOfAccountStatus = (BookOfAccountStatus)journal.Status;
                    book.BookOfAccountIndex = _helpers.CreateBookOfAccountIndex(journal, book);

                    // The signed amount used for the running balance; the stored Value stays
                    // positive.
                    var value = book.Value;

                    // Credits on Equity and Liabilities and debits on Expenses, OtherExpenses and
                    // CostOfSales count as negative; every other category adds its amount as is.
                    // For a liability credited 100 and then debited 30, the balances are -100 and
                    // -70.
                    switch (allChartOfAccounts[book.ChartOfAccountId].Category)
                    {
                        case ChartOfAccountCategory.Equity:
                        case ChartOfAccountCategory.Liabilities:

                            if (book.DebitCredit == FinancialTransactionType.Credit)
                            {
                                value = value * -1;
                            }

                            break;
                        case ChartOfAccountCategory.Expenses:
                        case ChartOfAccountCategory.OtherExpenses:
                        case ChartOfAccountCategory.CostOfSales:

                            if (book.DebitCredit == FinancialTransactionType.Debit)
                            {
                                value = value * -1;
                            }

                            break;
                    }

                    // Balance
                    var p = balances.FirstOrDefault(c => c.Key == book.ChartOfAccountId);

                    if (p.Key == default(long))
                    {
                        balances.Add(book.ChartOfAccountId, value);
                    }
                    else
                    {
                        balances[book.ChartOfAccountId] += value;
                    }

                    // Each line stores the account balance after itself, counted over all journals
                    // processed so far in list order.
                    book.Balance = balances[book.ChartOfAccountId];
                    book.ExcludeVoidBalance = default(decimal);
                }

                // The processed lines are kept for one insert at the end.
                allBooks.AddRange(lines);

            });

            // The insert is skipped when no journal produced lines.
            if (allBooks.Count() > 0)
            {
                // All lines of the run go straight into the BookOfAccounts collection in one
                // InsertMany call.
                _bookOfAccountMongoHandler.Context().Database.GetCollection<BookOfAccount>(MongoDBCollection.BookOfAccounts.ToString()).InsertMany(allBooks.ToArray(), null, default(System.Threading.CancellationToken));
            }

            // The returned list holds the same objects that were inserted.
            return allBooks;
        }

        /// <summary>
        /// Sums expense item totals by their debit or credit account id, for expense documents
        /// only. Any other type, or an expense without items, gives an empty dictionary.
        /// </summary>
        private Dictionary<long, decimal> _getExpenses(DocumentModel<IDocument, MongoDocument> model, List<COA> coas, FinancialTransactionType financialTransactionType)
        {
            var productItems = model.CurrentJson.ProductItems.ToList();
            var result = new Dictionary<long, decimal>() { };

            if (model.Current.GetDocumentType() == DocumentTypes.EX && productItems != null && productItems.Count() > 0)
            {
                switch (financialTransactionType)
                {
                    case FinancialTransactionType.Debit:
                        // Items without a debit account id are left out; items (5, 100), (5, 50)
                        // and (7, 20) give {5: 150, 7: 20}.
                        result = productItems
                            .Where(c => c.ExpenseDebitId.HasValue)
                            .Select(s => new { ExpenseDebitId = s.ExpenseDebitId.Value, Total = s.Total })
                            .GroupBy(n => new { n.ExpenseDebitId })
                            .Select(g => new { ExpenseDebitId = g.Key.ExpenseDebitId, Amount = g.Sum(c => c.Total) })
                            .ToDictionary(t => t.ExpenseDebitId, t => t.Amount);

                        break;

                    case FinancialTransactionType.Credit:
                        // Built the same way as the debit groups, using ExpenseCreditId.
                        result = productItems
                            .Where(c => c.ExpenseCreditId.HasValue)
                            .Select(s => new { ExpenseCreditId = s.ExpenseCreditId.Value, Total = s.Total })
                            .GroupBy(n => new { n.ExpenseCreditId })
                            .Select(g => new { ExpenseCreditId = g.Key.ExpenseCreditId, Amount = g.Sum(c => c.Total) })
                            .ToDictionary(t => t.ExpenseCreditId, t => t.Amount);

                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Sums recalculated item totals by revenue account and rounds each sum to two places.
        /// Items fall into three groups: service and product items with an id, other items with an
        /// id, and items without an id. Each group has one account for the Increase action and
        /// another for all other actions.
        /// </summary>
        private Dictionary<long, decimal> _getRevenues(DocumentModel<IDocument, MongoDocument> model, List<COA> coas, FinancialActions financialActions)
        {
            var productItems = model.CurrentJson.ProductItems.ToList();
            var result = new Dictionary<long, decimal>() { };

            if (productItems != null && productItems.Count() > 0)
            {
                var journalItems = new List<Logic.GeneralLedger.Rules.OpenAPIRules.JournalItem>() { };
                // The subtotal and discount are given to ReCalc only, the helper used when inline
                // discount is off.
                var subTotal = productItems.Sum(s => s.Total).ToRounding(2);
                // Inline discounts use the model's InlineDiscountValue; otherwise the discount
                // comes from the MongoDB copy.
                var discountAmount = model.Current.IsInlineDiscount ? model.Current.InlineDiscountValue.ToRounding(2) : (model.CurrentJson as BaseMongoDocument).Discount.ToRounding(2);
                var isVatInclusive = (model.CurrentJson as BaseMongoDocument).IsVatInclusive;
                var salesRevenues = new List<ProductTypes> { ProductTypes.Service, ProductTypes.Product };

                // Sales
                productItems.Where(c => c.Id.HasValue && salesRevenues.Contains(c.Type)).ToList().ForEach(delegate (ProductItem product)
                {
                    decimal total;

                    // The inline discount and inline VAT flags choose the recalculation helper,
                    // and the same choice is repeated for all three item groups.
                    if (model.CurrentJson.UseInlineDiscount && model.CurrentJson.UseInlineVat)
                    {
                        // The two inline helpers cast IsVatInclusive to bool, so it must have a
                        // value on those paths.
                        total = Logic.GeneralLedger.Rules.OpenAPIRules.OpenAPIRuleServiceHelper.ReCalcInlineVat(product, (bool)isVatInclusive);
                    }
                    else if (model.CurrentJson.UseInlineDiscount && !model.CurrentJson.UseInlineVat)
                    {
                        total = Logic.GeneralLedger.Rules.OpenAPIRules.OpenAPIRuleServiceHelper.ReCalcInlineDiscount(product, (bool)isVatInclusive, (decimal)_vatRate);
                    }
                    else
                    {
                        total = Logic.GeneralLedger.Rules.OpenAPIRules.OpenAPIRuleServiceHelper.ReCalc(product, isVatInclusive, subTotal, discountAmount, (decimal)_vatRate);
                    }

                    if (financialActions == FinancialActions.Increase)
                    {
                        // Increase documents book service and product items on FA1002, and all
                        // others on FA10002.
                        journalItems.Add(new Logic.GeneralLedger.Rules.OpenAPIRules.JournalItem(product.Id.Value, coas.GetId(ChartOfAccountId.FA1002), total));
                    }
                    else
                    {
                        journalItems.Add(new Logic.GeneralLedger.Rules.OpenAPIRules.JournalItem(product.Id.Value, coas.GetId(ChartOfAccountId.FA10002), total));
                    }
                });

                // Other product types
                productItems.Where(c => c.Id.HasValue && !salesRevenues.Contains(c.Type)).ToList().ForEach(delegate (ProductItem product)
                {
                    decimal total;

                    if (model.CurrentJson.UseInlineDiscount && model.CurrentJson.UseInlineVat)
                    {
                        total = Logic.GeneralLedger.Rules.OpenAPIRules.OpenAPIRuleServiceHelper.ReCalcInlineVat(product, (bool)isVatInclusive);
                    }
                    else if (model.CurrentJson.UseInlineDiscount && !model.CurrentJson.UseInlineVat)
                    {
                        total = Logic.GeneralLedger.Rules.OpenAPIRules.OpenAPIRuleServiceHelper.ReCalcInlineDiscount(product, (bool)isVatInclusive, (decimal)_vatRate);
                    }
                    else
                    {
                        total = Logic.GeneralLedger.Rules.OpenAPIRules.OpenAPIRuleServiceHelper.ReCalc(product, isVatInclusive, subTotal, discountAmount, (decimal)_vatRate);
                    }

                    if (financialActions == FinancialActions.Increase)
                    {
                        // Other item types with an id go to FA1009 for Increase and FA05003
                        // otherwise.
                        journalItems.Add(new Logic.GeneralLedger.Rules.OpenAPIRules.JournalItem(product.Id.Value, coas.GetId(ChartOfAccountId.FA1009), total));
                    }
                    else
                    {
                        journalItems.Add(new Logic.GeneralLedger.Rules.OpenAPIRules.JournalItem(product.Id.Value, coas.GetId(ChartOfAccountId.FA05003), total));
                    }
                });

                // Null
                productItems.Where(c => !c.Id.HasValue).ToList().ForEach(delegate (ProductItem product)
                {
                    decimal total;

                    if (model.CurrentJson.UseInlineDiscount && model.CurrentJson.UseInlineVat)
                    {
                        total = Logic.GeneralLedger.Rules.OpenAPIRules.OpenAPIRuleServiceHelper.ReCalcInlineVat(product, (bool)isVatInclusive);
                    }
                    else if (model.CurrentJson.UseInlineDiscount && !model.CurrentJson.UseInlineVat)
                    {
                        total = Logic.GeneralLedger.Rules.OpenAPIRules.OpenAPIRuleServiceHelper.ReCalcInlineDiscount(product, (bool)isVatInclusive, (decimal)_vatRate);
                    }
                    else
                    {
                        total = Logic.GeneralLedger.Rules.OpenAPIRules.OpenAPIRuleServiceHelper.ReCalc(product, isVatInclusive, subTotal, discountAmount, (decimal)_vatRate);
                    }

                    if (financialActions == FinancialActions.Increase)
                    {
                        journalItems.Add(new Logic.GeneralLedger.Rules.OpenAPIRules.JournalItem(0, coas.GetId(ChartOfAccountId.FA1014), total));
                    }
                    else
                    {
                        journalItems.Add(new Logic.GeneralLedger.Rules.OpenAPIRules.JournalItem(0, coas.GetId(ChartOfAccountId.FA05033), total));
                    }
                });

                // Items on the same account are summed and then rounded; two items of 33.333 and
                // 33.333 on one account give 66.67.
                result = journalItems.GroupBy(n => new { n.ChartOfAccountId })
                    .Select(g => new { ChartOfAccountId = g.Key.ChartOfAccountId, Amount = g.Sum(c => c.Total) })
                    .ToDictionary(t => t.ChartOfAccountId, t => t.Amount.ToRounding(2));
            }

            return result;
        }

        /// <summary>
        /// Adds an account as the first child of parentCoa in the company's nested-set tree. It
        /// opens a two-slot gap right after the parent's Left value and then saves the new account
        /// in that gap through the given context.
        /// </summary>
        private void _createCOA(InvoicingEntities context, ChartOfAccount parentCoa, string accountCode, string accountName)
        {
            // Shifts by 2 every Left and Right value above the parent's Left for this company,
            // which also moves the parent's own Right.
            var sql = "UPDATE [gl].[ChartOfAccount] SET [Left] = [Left] + {0} WHERE [CompanyId] = {1} AND  [Left] > {2};" +
                      "UPDATE [gl].[ChartOfAccount] SET [Right] = [Right] + {0} WHERE [CompanyId] = {1} AND [Right] > {2}";

            // For a parent with Left 10 and Right 15, nodes with Left above 10 move by 2, the
            // parent's Right becomes 17, and the new child takes Left 11 and Right 12.
            context.Database.ExecuteSqlCommand(sql, 2, _currentProfile.Company.Id, parentCoa.Left);

            var now = DateTime.Now;

            // Category and IsBank come from the parent, the same name fills both name fields, and
            // the account is saved unlocked, not receivable and marked default.
            var newCoa = new ChartOfAccount()
            {
                Code = accountCode,
                NameLocal = accountName,
                NameForeign = accountName,
                ParentId = parentCoa.Id,
                Left = (parentCoa.Left + 1),
                Right = (parentCoa.Left + 2),
                CompanyId = _currentProfile.Company.Id,
                Modifiedby = _currentProfile.User.Id,
                Category = parentCoa.Category,
                IsDelete = false,
                Modifiedon = now,
                Createdon = now,
                IsReceivable = false,
                IsLock = false,
                IsBank = parentCoa.IsBank,
                IsDefault = true,
                BankAccount = null,
            };

            context.ChartOfAccount.Add(newCoa);
            // The shift above runs as its own SQL command before this save, so a failed save
            // leaves the gap open.
            context.SaveChanges();
        }
    }
}
