/*
 * Sets up customers and invoices through small helpers that each open their own request container,
 * then drives the document, ledger, bank-account, expense-category and user logic. What was stored
 * is checked through a later container. Model writes matching figures on the relational row
 * (Current) and the MongoDocument body (CurrentJson), and the helpers read back the ids that the
 * create calls fill on the objects passed in. The ledger tests find journal entries by the invoice
 * id, its document type and IsSystemDocument, and read book-of-account lines through the concrete
 * Mongo handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Interface;
using Dallanix.Data;
using Dallanix.Data.Model;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.GeneralLedger.Logics;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Logics;
using Dallanix.Logic.Models;
using Newtonsoft.Json;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    /// <summary>
    /// Jobs that the data layer stopped: saving new links, edits of rows already loaded, conversions,
    /// reversals and sums over the book of account.
    /// </summary>
    [Collection("servers")]
    public class DataLayerTests
    {
        /// <summary>
        /// The publication date of every document Model builds; due dates fall 30 days after it.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 11, 9);

        private readonly Servers _servers;

        public DataLayerTests(Servers servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// Creates a corporate customer in its own container and returns its id. Every customer
        /// made here has the same tax id and email, so only the name and id tell them apart.
        /// </summary>
        private long CreateCustomer(string name)
        {
            using (var container = _servers.Request())
            {
                return container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact
                {
                    ContactType = ContactTypes.Customer,
                    ContactGroup = ContactGroups.Corporation,
                    NameLocal = name,
                    CompanyTaxId = "0105500000003",
                    Email = "data@example.com"
                }).Id;
            }
        }

        /// <summary>
        /// A client's body of one line of 1,000 with 7% VAT added.
        /// </summary>
        private static DocumentModel<T, MongoDocument> Model<T>(T current, long contactId) where T : class, IDocument
        {
            // The row's figures match the body's: 1000 before VAT, all of it vatable, and 70 of
            // VAT in both VATValue and VatAmount. With the body's Total of 1070 that is 1000 + 7%.
            current.SubTotal = 1000;
            current.TotalAfterDiscount = 1000;
            current.VatableAmount = 1000;
            current.VATValue = 70;
            current.VatAmount = 70;
            current.DueDate = Day.AddDays(30);
            return new DocumentModel<T, MongoDocument>
            {
                Current = current,
                CurrentJson = new MongoDocument
                {
                    ContactId = contactId,
                    PublishedOn = Day,
                    DueDate = Day.AddDays(30),
                    IsVat = true,
                    VATRate = 7,
                    VatableAmount = 1000,
                    Total = 1070,
                    CreditType = CreditTypes.Credit,
                    ProductItems = new List<ProductItem> { new ProductItem { Name = "Service", Quantity = 1, PricePerUnit = 1000, Total = 1000, VatRate = 7, IsVat = true } }
                }
            };
        }

        /// <summary>
        /// Creates a credit invoice awaiting payment in its own container and returns the model,
        /// whose Current.Id the callers then use.
        /// </summary>
        private DocumentModel<Invoice, MongoDocument> CreateInvoice(long contactId)
        {
            var invoice = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, contactId);
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, invoice));
            }
            return invoice;
        }

        [Fact]
        public void ABatchReceiptOverTwoInvoicesLinksAndClosesBoth()
        {
            var contactId = CreateCustomer("Batch Customer");
            var invoices = new[] { CreateInvoice(contactId), CreateInvoice(contactId) };
            // Worked: two invoices of 1000 + 70 give the receipt 2000 before VAT and 2140 in all.
            // Each product line stands for one invoice, carrying its id, serial and figures under
            // the TaxInvoice type.
            var receipt = Model(new Receipt { IsBatchDocument = true }, contactId);
            receipt.Current.SubTotal = 2000;
            receipt.CurrentJson.Total = 2140;
            receipt.CurrentJson.ProductItems = invoices.Select(i => new ProductItem
            {
                DocumentId = i.Current.Id,
                DocumentSerial = i.Current.DocumentSerial,
                DocumentType = DocumentTypes.TaxInvoice,
                DocumentGrandTotal = 1070,
                DocumentVat = 70,
                DocumentExemptAmount = 0,
                DocumentVatableAmount = 1000,
                DocumentTotalWithoutVat = 1000,
                Total = 1070
            }).ToList();
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<ReceiptLogic>().CreateUpdateBatchDocument(CreateUpdateMode.Create, receipt));
            }
            using (var container = _servers.Request())
            {
                // Links are read from the receipt's side: its id, the Receipt type, not deleted.
                // Ordering both id lists lets the comparison ignore the order in which the links
                // were stored.
                var links = container.Resolve<IDataHandler<DocumentReference>>().FindList(r => r.DocumentId == receipt.Current.Id && r.DocumentType == DocumentTypes.Receipt && !r.IsDelete);
                Assert.Equal(invoices.Select(i => i.Current.Id).OrderBy(id => id), links.Select(r => r.ReferenceId).OrderBy(id => id));
                var ids = invoices.Select(i => i.Current.Id).ToList();
                // Paying both invoices in full through the batch receipt is expected to close each
                // of them.
                Assert.All(container.Resolve<IDataHandler<Invoice>>().FindList(i => ids.Contains(i.Id)), i => Assert.Equal(InvoiceStatus.CLOSED, i.Status));
            }
        }

        [Fact]
        public void ABankAccountEditedFromTheClientsBodyTakesTheNewDetailsOnItsLedgerAccount()
        {
            ChartOfAccountTreeResult node;
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<BankAccountLogic>();
                // The parent folder is looked up from the bank account being filed, and the code
                // is the next free one under that parent; both are filled in before
                // CreateChartOfAccount.
                var coa = new ChartOfAccount { BankAccount = new BankAccount { BankId = 1, AccountName = "Sales", AccountNumber = "777-0-00001-1", AccountType = (int)BankAccountType.Saving, Branch = "Silom" } };
                coa.ParentId = logic.FindCharOfAccountFolder(coa);
                coa.Code = logic.GetAvailableChartOfAccountCode(coa.ParentId.Value);
                node = logic.CreateChartOfAccount(coa);
            }
            using (var container = _servers.Request())
            {
                // The body the client sends back: the account as listed, with the bank details changed.
                var stored = container.Resolve<IDataHandler<ChartOfAccount>>().Find(a => a.Id == node.Id);
                // The JSON round trip gives a detached copy shaped like a client body;
                // ReferenceLoopHandling.Ignore skips any object cycles, which Json.NET otherwise
                // rejects.
                var body = JsonConvert.DeserializeObject<ChartOfAccount>(JsonConvert.SerializeObject(stored, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
                // The bank account keeps its stored Id, so the update is aimed at that row; only
                // the account number and branch differ.
                body.BankAccount = new BankAccount { Id = node.BankAccount.Id, BankId = 1, AccountName = "Sales", AccountNumber = "777-0-00009-9", AccountType = (int)BankAccountType.Saving, Branch = "Sathorn" };
                var edited = container.Resolve<BankAccountLogic>().UpdateChartOfAccount(node.Id, body);
                // Editing the bank details is expected to leave the ledger code unchanged.
                Assert.Equal(node.Code, edited.Code);
            }
            using (var container = _servers.Request())
            {
                var account = container.Resolve<IDataHandler<ChartOfAccount>>().Find(a => a.Id == node.Id);
                var bank = container.Resolve<IDataHandler<BankAccount>>().Find(b => b.Id == node.BankAccount.Id);
                Assert.Equal("Sathorn", bank.Branch);
                Assert.Equal("777-0-00009-9", bank.AccountNumber);
                // The ledger account's foreign name is expected to be rebuilt from the new bank
                // details, ending with the new account number.
                Assert.EndsWith("777-0-00009-9", account.NameForeign);
            }
        }

        [Fact]
        public void ANewExpenseCategoryNameIsFiledOnceUnderTheCompanyAndListed()
        {
            ExpenseCategory first;
            ExpenseCategory again;
            using (var container = _servers.Request())
            {
                // The same category is requested twice from separate containers, first padded with
                // spaces, then in lower case. The same Id and a single listed entry named Courier
                // mean the name is trimmed, matched regardless of case, and kept as first given.
                first = container.Resolve<IExpenseCategoryService>().HandleCategory(" Courier ", 0);
            }
            using (var container = _servers.Request())
            {
                again = container.Resolve<IExpenseCategoryService>().HandleCategory("courier", 0);
            }
            Assert.Equal(first.Id, again.Id);
            using (var container = _servers.Request())
            {
                Assert.Single(container.Resolve<IExpenseCategoryService>().FindCategories(null), c => c.Name == "Courier");
            }
        }

        [Fact]
        public void AQuotationConvertedToAnInvoiceGivesANumberedInvoiceLinkedToIt()
        {
            var contactId = CreateCustomer("Conversion Customer");
            var quotation = Model(new Quotation(), contactId);
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<QuotationLogic>().CreateUpdate(CreateUpdateMode.Create, quotation));
            }
            // The invoice only references the quotation. Upgrade is expected to save it as a new
            // invoice with its own number, not the quotation's.
            var invoice = Model(new Invoice(), contactId);
            invoice.Current.DocumentReferences = new List<DocumentReference> { new DocumentReference { ReferenceId = quotation.Current.Id, ReferenceDocumentType = DocumentTypes.Quotation, Type = DocumentReferenceTypes.Reference } };
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<InvoiceLogic>().Upgrade(invoice));
            }
            using (var container = _servers.Request())
            {
                var stored = container.Resolve<IDataHandler<Invoice>>().Find(i => i.Id == invoice.Current.Id);
                Assert.Equal(1, stored.CompanyId);
                Assert.False(string.IsNullOrEmpty(stored.DocumentSerial));
                Assert.NotEqual(quotation.Current.DocumentSerial, stored.DocumentSerial);
                // The row's DocumentId holds the body's ObjectId as text; it is parsed here to
                // load the body from Mongo.
                var detail = container.Resolve<IMongoDataHandler<MongoDocument, IMongoDBContext>>().FindDocument(new MongoDB.Bson.ObjectId(stored.DocumentId));
                Assert.Equal(stored.DocumentSerial, detail.DocumentSerial);
                // The link is read from the invoice's side and carries the quotation's serial as
                // well as its id.
                var link = container.Resolve<IDataHandler<DocumentReference>>().Find(r => r.DocumentId == stored.Id && r.DocumentType == DocumentTypes.Invoice && !r.IsDelete);
                Assert.Equal(quotation.Current.Id, link.ReferenceId);
                Assert.Equal(quotation.Current.DocumentSerial, link.ReferenceDocumentSerial);
                // Posted once: by its own save, not again after the link is made.
                Assert.Single(container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == stored.Id && j.ReferenceDocumentType == DocumentTypes.Invoice && j.IsSystemDocument));
            }
        }

        [Fact]
        public void TheCompanysUsersAreListedWithTheirRole()
        {
            using (var container = _servers.Request())
            {
                // Single fails if the owner's email appears more than once in GetList, as well as
                // when it is missing.
                var owner = container.Resolve<UserLogic>().GetList().Single(u => u.Email == "owner@example.com");
                Assert.Equal("Administrator", owner.RoleName);
                // GetUserList reports a combined Name, and the expected one belongs to a user the
                // fixture provides.
                Assert.Contains(container.Resolve<UserLogic>().GetUserList(), u => u.Name == "Malee Suksan");
            }
        }

        [Fact]
        public void ADeletedInvoiceTakesItsLedgerEntryAway()
        {
            var invoice = CreateInvoice(CreateCustomer("Deleted Invoice Customer"));
            using (var container = _servers.Request())
            {
                // Delete takes a list of ids and reports success as a bool.
                Assert.True(container.Resolve<InvoiceLogic>().Delete(new List<long> { invoice.Current.Id }));
            }
            using (var container = _servers.Request())
            {
                // The system-posted entry is expected to stay in place with status DELETE rather
                // than be removed, and each of its book lines to be marked Void.
                var entry = container.Resolve<IDataHandler<JournalEntry>>().Find(j => j.ReferenceId == invoice.Current.Id && j.ReferenceDocumentType == DocumentTypes.Invoice && j.IsSystemDocument);
                Assert.Equal(JournalEntryStatus.DELETE, entry.Status);
                var book = container.Resolve<Dallanix.Data.Interfaces.IBookOfAccountMongoHandler>();
                Assert.All(((Dallanix.Data.Handlers.BookOfAccountMongoHandler)book).FindBookOfAccount(1, entry.Id), l => Assert.Equal(BookOfAccountStatus.Void, l.BookOfAccountStatus));
            }
        }

        [Fact]
        public void AVoidedInvoiceHasItsLedgerEntryReversed()
        {
            var invoice = CreateInvoice(CreateCustomer("Voided Invoice Customer"));
            using (var container = _servers.Request())
            {
                // ChangeStatus takes a map from each document id to its new status.
                Assert.True(container.Resolve<InvoiceLogic>().ChangeStatus(new Dictionary<long, Enum> { { invoice.Current.Id, InvoiceStatus.Void } }));
            }
            using (var container = _servers.Request())
            {
                var entries = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == invoice.Current.Id && j.ReferenceDocumentType == DocumentTypes.Invoice && j.IsSystemDocument);
                // The entry (three lines) is voided and a reversing copy (voided too) is posted beside it.
                Assert.Equal(new[] { JournalEntryStatus.Void, JournalEntryStatus.Void }, entries.Select(j => j.Status));
                var book = (Dallanix.Data.Handlers.BookOfAccountMongoHandler)container.Resolve<Dallanix.Data.Interfaces.IBookOfAccountMongoHandler>();
                var lines = book.FindBookOfAccount(1, entries.Select(j => j.Id).ToArray());
                // Summed over both entries, total debits must equal total credits across all six
                // lines.
                Assert.Equal(lines.Where(l => l.DebitCredit == FinancialTransactionType.Debit).Sum(l => l.Value), lines.Where(l => l.DebitCredit == FinancialTransactionType.Credit).Sum(l => l.Value));
                Assert.Equal(6, lines.Count());
            }
        }

        [Fact]
        public void TheTrialBalanceWithDraftsAddsUpTheBookOnTheServer()
        {
            var date = new DateTime(2018, 3, 9);
            using (var container = _servers.Request())
            {
                var journals = container.Resolve<JournalEntryLogic>();
                var leaves = container.Resolve<ChartOfAccountLogic>().GetLeafNodes();
                // A pending journal voucher dated within the month the report asks for, with one
                // debit of 512.34 to account 11110 and an equal credit to 43000, so the entry
                // balances.
                var entry = new JournalEntry
                {
                    DocumentType = DocumentTypes.JournalVoucher,
                    DocumentDate = date,
                    Status = JournalEntryStatus.Pending,
                    Description = "Drafts test",
                    BookOfAccounts = new List<BookOfAccount>
                    {
                        new BookOfAccount { RowNumber = 1, ChartOfAccountId = leaves.Single(c => c.Code == "11110").Id, DebitCredit = FinancialTransactionType.Debit, Value = 512.34m, Description = "debit" },
                        new BookOfAccount { RowNumber = 2, ChartOfAccountId = leaves.Single(c => c.Code == "43000").Id, DebitCredit = FinancialTransactionType.Credit, Value = 512.34m, Description = "credit" }
                    }
                };
                // CreateUpdate reports success in Item1 of its tuple, and the entry's Id that it
                // fills is what Approve takes.
                Assert.True(journals.CreateUpdate(new List<JournalEntry> { entry }).Item1);
                Assert.True(journals.Approve(entry.Id));
            }
            using (var container = _servers.Request())
            {
                // The report is for the month named by the text, with two true flags. The
                // voucher's 512.34 is expected in the second debit and credit columns of its two
                // accounts.
                var report = container.Resolve<TrialBalanceLogic>().GetReport(FilterBy.Month, "2018-03", true, true);
                Assert.Contains(report.Assets, a => a.Code == "11110" && a.DebitValue2 == 512.34m);
                Assert.Contains(report.Revenue, r => r.Code == "43000" && r.CreditValue2 == 512.34m);
            }
        }

        [Fact]
        public void AQuotationListShowsAttachmentsAndLeavesDeletedQuotationsOut()
        {
            var contactId = CreateCustomer("Attachment Customer");
            var attached = Model(new Quotation(), contactId);
            // Only the first quotation carries a gallery, with one media item; the second is
            // created and then deleted so the list can be checked for both cases.
            attached.Current.Gallery = new Gallery { Media = new List<Media> { new Media { Url = "scan.png", Description = "Signed scan" } } };
            var deleted = Model(new Quotation(), contactId);
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<QuotationLogic>().CreateUpdate(CreateUpdateMode.Create, attached));
            }
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<QuotationLogic>().CreateUpdate(CreateUpdateMode.Create, deleted));
            }
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<QuotationLogic>().Delete(new List<long> { deleted.Current.Id }));
            }
            using (var container = _servers.Request())
            {
                // The page size of 100 is expected to cover every quotation these tests create;
                // the matching entry is cast to DocumentResult to read its Media.
                var listed = container.Resolve<QuotationLogic>().FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 100 }).List;
                Assert.Equal("scan.png", Assert.Single(((DocumentResult)listed.Single(d => d.RecordId == attached.Current.Id)).Media).Url);
                Assert.DoesNotContain(listed, d => d.RecordId == deleted.Current.Id);
            }
            using (var container = _servers.Request())
            {
                // A status change sends the document as listed, attachments and all, to the websocket queue.
                Assert.True(container.Resolve<QuotationLogic>().ChangeStatus(new Dictionary<long, Enum> { { attached.Current.Id, QuotationStatus.Approved } }));
            }
        }
    }
}
