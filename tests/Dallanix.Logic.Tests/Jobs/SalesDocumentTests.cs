/*
 * Integration tests that drive the sales-document logic through request containers from one shared
 * Servers fixture, then read back the stored rows, the Mongo-held document bodies and the ledger
 * lines posted for each document. The documents covered are quotations, billing notes, invoices,
 * cash invoices, receivable invoices, receipts, credit notes and debit notes. Helpers build a
 * request body with fixed totals (2 x 1,500 plus 7% VAT = 3,210), create invoices and credit
 * notes, and link a document to its source. Posted and Lines turn each approved system journal
 * entry into sorted "Debit/Credit value code" strings that the assertions compare. Most steps open
 * a fresh container for each request, so later checks read what an earlier request wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers;
using Core.Interface;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.GeneralLedger.Logics.ExportExcelLogics;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Logics.Documents;
using Dallanix.Logic.Models;
using MongoDB.Bson;
using OfficeOpenXml;
using CashInvoice = Dallanix.Data.Models.CashInvoice;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    /// <summary>
    /// xUnit gives every class in the "servers" collection the same Servers instance through the
    /// constructor and does not run them in parallel. Data left by one test is therefore still
    /// there for the next, which is why listings below filter by a customer made in the test or
    /// look rows up by Id.
    /// </summary>
    [Collection("servers")]
    public class SalesDocumentTests
    {
        /// <summary>
        /// Every body built by Model is published on this day. Payments are dated a few days after
        /// it, so a sale and its payment land on different document dates. The month search uses
        /// its year and month.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 14);

        /// <summary>
        /// Source of request containers: Request() acts as the company owner and Request(userName)
        /// acts as another member.
        /// </summary>
        private readonly Servers _servers;

        public SalesDocumentTests(Servers servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// Creates a customer contact in its own request and returns its Id, which the bodies below
        /// carry as ContactId. The group defaults to Corporation; the withholding test passes
        /// ContactGroups.Others.
        /// </summary>
        private long CreateCustomer(string name, ContactGroups group = ContactGroups.Corporation)
        {
            using (var container = _servers.Request())
            {
                return container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact
                {
                    ContactType = ContactTypes.Customer,
                    ContactGroup = group,
                    NameLocal = name,
                    CompanyTaxId = "0105500000002",
                    Email = "buyer@example.com"
                }).Id;
            }
        }

        /// <summary>
        /// The body a client sends: 2 x 1,500 with 7% VAT added, the totals worked out beforehand.
        /// </summary>
        private static DocumentModel<T, MongoDocument> Model<T>(T current, long contactId, string item) where T : class, IDocument
        {
            // The header totals must agree with the body set below: 2 x 1,500 = 3,000 before VAT,
            // 7% of 3,000 = 210, and 3,000 + 210 = 3,210. The ledger assertions in this class
            // expect exactly these figures.
            current.SubTotal = 3000;
            current.TotalAfterDiscount = 3000;
            current.VatableAmount = 3000;
            current.VATValue = 210;
            current.VatAmount = 210;
            current.DueDate = Day.AddDays(30);
            // The contact, the publication day and the line items are set only on the body
            // (CurrentJson). A test that needs a different day on the header, such as the month
            // search, sets PublishedOn on both.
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
                    VatableAmount = 3000,
                    Total = 3210,
                    ProductItems = new List<ProductItem> { new ProductItem { Name = item, Quantity = 2, PricePerUnit = 1500, Total = 3000, VatRate = 7, IsVat = true } }
                }
            };
        }

        [Fact]
        public void AQuotationCreatedIsListedWithItsSerialAndItsDetailIsKept()
        {
            // A fresh customer for each test keeps this test's contact apart from those the shared
            // fixture already holds.
            var contactId = CreateCustomer("Quotation Customer");
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<QuotationLogic>();
                var first = Model(new Quotation(), contactId, "Consulting");
                var second = Model(new Quotation(), contactId, "Consulting");
                // Create fills Current on the passed model in place: its Id, DocumentSerial and
                // DocumentId are read from first.Current and second.Current afterwards.
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Create, first));
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Create, second));

                // The list is unfiltered, so it can hold quotations from other tests; rows are
                // picked by RecordId rather than by position.
                var listed = logic.FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 100 }).List;

                // Single also proves the new quotation is listed exactly once.
                var row = listed.Single(d => d.RecordId == first.Current.Id);
                Assert.StartsWith("QT202612", row.DocumentSerial);
                // The listed total is expected to be the body's 3,210, not the header's 3,000
                // subtotal; the cast to DocumentResult exposes Total on the row.
                Assert.Equal(3210m, ((DocumentResult)row).Total);
                Assert.False(first.Current.IsDelete);
                // Two creates in a row must not share a serial.
                Assert.NotEqual(row.DocumentSerial, listed.Single(d => d.RecordId == second.Current.Id).DocumentSerial);
                // Narrowed to a document that isn't there, the list is empty.
                var entities = (InvoicingEntities)container.Resolve<IDocumentDataHandler<Quotation>>().Context();
                // This overload takes a base query of quotation rows from the handler's
                // InvoicingEntities context; no row has Id 0, so the result must be empty even
                // though the paging is unchanged.
                Assert.Empty(logic.FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 100 }, entities.Quotation.Where(q => q.Id == 0)).List);
                // DocumentId holds the body's ObjectId as a string. The body is expected to carry
                // the same serial as the listed row and the item name given at create.
                var detail = container.Resolve<IMongoDataHandler<MongoDocument, IMongoDBContext>>().FindDocument(new ObjectId(first.Current.DocumentId));
                Assert.Equal(row.DocumentSerial, detail.DocumentSerial);
                Assert.Equal("Consulting", detail.ProductItems.Single().Name);
            }
        }

        /// <summary>
        /// The running number is read from the serial's last four characters, so a serial ending in
        /// "0042" gives 42. This holds only while serials end in four digits.
        /// </summary>
        private static int Number(DocumentModel<Invoice, MongoDocument> invoice)
        {
            return int.Parse(invoice.Current.DocumentSerial.Substring(invoice.Current.DocumentSerial.Length - 4));
        }

        [Fact]
        public void ADeletedInvoiceGivesItsNumberBackOnlyWhenItHoldsTheLastOne()
        {
            // The invoices are made in order: the first is deleted, and the second then holds the
            // highest number.
            var contactId = CreateCustomer("Numbered Invoice Customer");
            var deleted = CreateInvoice(contactId);
            var last = CreateInvoice(contactId);
            using (var container = _servers.Request())
            {
                // Deleting an invoice that does not hold the last number does not free that
                // number.
                Assert.True(container.Resolve<InvoiceLogic>().Delete(new List<long> { deleted.Current.Id }));
            }
            var next = CreateInvoice(contactId);
            // If deleted took 0041 and last took 0042, the next invoice gets 0043, not 0041.
            Assert.Equal(Number(last) + 1, Number(next));

            using (var container = _servers.Request())
            {
                // The next invoice now holds the highest number, so deleting it returns that
                // number to the sequence.
                Assert.True(container.Resolve<InvoiceLogic>().Delete(new List<long> { next.Current.Id }));
            }
            // The invoice created after that deletion gets the same serial as the one deleted.
            Assert.Equal(next.Current.DocumentSerial, CreateInvoice(contactId).Current.DocumentSerial);
        }

        [Fact]
        public void AnInvoiceListTotalsTheValueOfEveryInvoiceItMatches()
        {
            var contactId = CreateCustomer("Listed Invoice Customer");
            var first = CreateInvoice(contactId);
            CreateInvoice(contactId);
            using (var container = _servers.Request())
            {
                // The page holds a single row, but the totals are expected to cover every invoice
                // that matches the filter.
                var listed = container.Resolve<InvoiceLogic>().FindResultBy(new DocumentQuery
                {
                    CurrentPage = 1,
                    PageSize = 1,
                    Filter = new List<FilterOptions> { new FilterOptions { ColumnName = "ContactId", ColumnValue = contactId.ToString() } }
                });
                // Total counts both of this customer's invoices even with PageSize 1.
                Assert.Equal(2, listed.Total);
                // Without this check, a zero value would make 2 x 0 = 0 pass the next assertion
                // trivially.
                Assert.NotEqual(0m, first.Current.Value);
                // TotalValue is the sum over every match: two invoices of equal value give twice
                // one invoice's Value.
                Assert.Equal(2 * first.Current.Value, listed.TotalValue);
            }
        }

        [Fact]
        public void AnInvoiceListFilteredByItsBillTakesTheBillsFieldsIntoTheInvoiceBody()
        {
            var contactId = CreateCustomer("Bill Filter Customer");
            var invoice = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, contactId, "Scanned service");
            // The tax item's Id is what the listing is expected to copy into the body's
            // BillTaxItemId.
            invoice.CurrentJson.TaxIvItems = new List<TaxIvItem> { new TaxIvItem { Id = "tax-1", tax = 210 } };
            // The preview URL is set on the body's only line and must survive the listing.
            invoice.CurrentJson.ProductItems.Single().transectionQuotationPreviewUrl = "page-1.png";
            using (var container = _servers.Request())
            {
                // The invoice is created in its own request before the listing requests run.
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, invoice));
            }
            // The same list asked for twice: the second pass finds the tax items the first moved.
            for (var pass = 0; pass < 2; pass++)
            {
                // Each pass opens a new container, so the second pass reads what the first pass
                // stored.
                using (var container = _servers.Request())
                {
                    // InputBills names this invoice by Id, and the contact filter keeps other
                    // tests' invoices out. Result blocks on the asynchronous call.
                    var listed = container.Resolve<InvoiceLogic>().FindResultByAsync(new DocumentQuery
                    {
                        CurrentPage = 1,
                        PageSize = 10,
                        Filter = new List<FilterOptions> { new FilterOptions { ColumnName = "ContactId", ColumnValue = contactId.ToString() } },
                        InputBills = new List<InputBill> { new InputBill { id = invoice.Current.Id } }
                    }, null, true).Result;

                    // The bill filter must leave this single invoice in the list.
                    Assert.Equal(invoice.Current.Id, listed.List.Single().RecordId);
                    var body = container.Resolve<IMongoDataHandler<MongoDocument, IMongoDBContext>>().FindDocument(new ObjectId(invoice.Current.DocumentId));
                    // The body is read back from Mongo after the listing, so these checks see what
                    // the listing stored.
                    Assert.Equal("tax-1", body.BillTaxItemId);
                    Assert.Equal("page-1.png", body.ProductItems.Single().transectionQuotationPreviewUrl);
                }
            }
        }

        [Fact]
        public void AnInvoiceSearchForAMonthListsOnlyTheInvoicesPublishedInIt()
        {
            var contactId = CreateCustomer("Monthly Search Customer");
            // This invoice is published on Day through Model.
            var december = CreateInvoice(contactId);
            // Model puts Day on the body, so the earlier day is set on both the header and the
            // body here.
            var november = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment, PublishedOn = Day.AddMonths(-1) }, contactId, "Service");
            november.CurrentJson.PublishedOn = Day.AddMonths(-1);
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<InvoiceLogic>();
                // Created in the same request as the search that follows.
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Create, november));

                // A month-to-date range for Day's year and month must keep the invoice published
                // one month earlier out of the result.
                var listed = logic.SearchResultByAsync(new DocumentQuery
                {
                    CurrentPage = 1,
                    PageSize = 10,
                    Range = DataRange.MonthToDate,
                    Year = 2026,
                    Month = 12,
                    Filter = new List<FilterOptions> { new FilterOptions { ColumnName = "ContactId", ColumnValue = contactId.ToString() } }
                }).Result;

                // Single fails if the earlier invoice is listed too, or if the December one is
                // missing.
                Assert.Equal(december.Current.Id, listed.List.Single().RecordId);
            }
        }

        [Fact]
        public void AnInvoiceIsPostedToTheLedgerAndACashPaymentMakesItPaid()
        {
            var contactId = CreateCustomer("Invoice Customer");
            // WaitingForPayment is the status the test sets before the invoice is paid.
            var invoice = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, contactId, "Delivery");
            // Paid on the invoice, not on credit (a credit invoice is paid through a receipt made from it).
            invoice.CurrentJson.CreditType = CreditTypes.CashOrBankingService;
            using (var container = _servers.Request())
            {
                // The first request only creates the invoice; the payment runs in a second
                // request.
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, invoice));
            }
            using (var container = _servers.Request())
            {
                // The amount collected equals the full 3,210, taken three days after Day so the
                // payment entry can be told apart from the sale's by date.
                var paid = container.Resolve<IPayableDocumentService<Invoice>>().UpdateReceivePayment(new PaymentModel
                {
                    PaymentMethod = PaymentMethod.Cash,
                    DateNow = Day.AddDays(3),
                    AmountCollected = 3210
                }, invoice.Current.Id);

                // UpdateReceivePayment returns true for the payment it accepted.
                Assert.True(paid);
                // The invoice is re-read from storage, not from the model, so status and compile
                // state are what was stored.
                var stored = container.Resolve<IDataHandler<Invoice>>().Find(i => i.Id == invoice.Current.Id);
                Assert.Equal(InvoiceStatus.Paid, stored.Status);
                Assert.Equal(RuleCompileStatus.COMPILED, stored.RuleCompileStatus);

                // The sale is booked on the invoice date, the payment on the day it was taken.
                var entries = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == invoice.Current.Id && j.IsSystemDocument).ToList();
                // Lines needs FindBookOfAccount, which the test reaches through the concrete
                // handler type behind the interface.
                var book = (Dallanix.Data.Handlers.BookOfAccountMongoHandler)container.Resolve<Dallanix.Data.Interfaces.IBookOfAccountMongoHandler>();
                // Single on each date requires exactly one system entry for the sale and one for
                // the payment.
                var sale = entries.Single(j => j.DocumentDate == Day);
                var payment = entries.Single(j => j.DocumentDate == Day.AddDays(3));
                // The payment clears the debtor the sale booked (11810), with no rounding line.
                Assert.Equal(new[] { "Credit 210 21200", "Credit 3000 42100", "Debit 3210 11810" }, Lines(book, sale));
                // Cash (11100) takes the 3,210 that the debtor line gives up.
                Assert.Equal(new[] { "Credit 3210 11810", "Debit 3210 11100" }, Lines(book, payment));
            }
        }

        [Fact]
        public void AnInvoicePaidThroughAnotherChannelIsPostedToThatChannel()
        {
            // The customer is made inline; CashOrBankingService lets the invoice itself take the
            // payment.
            var invoice = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, CreateCustomer("Channel Customer"), "Service");
            invoice.CurrentJson.CreditType = CreditTypes.CashOrBankingService;
            ChartOfAccountTreeResult channel;
            using (var container = _servers.Request())
            {
                // The channel's chart-of-account entry is built in three steps that depend on each
                // other: the folder is found from the channel settings, the free code is taken
                // under that folder, and only then is the account created.
                var logic = container.Resolve<Logics.OtherChannelsLogic>();
                var coa = new ChartOfAccount { OtherChannels = new OtherChannels { Name = "QR", Channel = PaymentChannelsType.BurTP, Type = OtherChannelsType.Deposit } };
                coa.ParentId = logic.FindCharOfAccountFolder(coa);
                coa.Code = logic.GetAvailableChartOfAccountCode(coa.ParentId.Value);
                channel = logic.CreateChartOfAccount(coa);
                // The invoice is created in the same request as the channel account.
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, invoice));
            }
            using (var container = _servers.Request())
            {
                // OtherChannelId tells the payment which channel account to post to.
                Assert.True(container.Resolve<IPayableDocumentService<Invoice>>().UpdateReceivePayment(new PaymentModel
                {
                    PaymentMethod = PaymentMethod.OtherChannel,
                    DateNow = Day.AddDays(2),
                    AmountCollected = 3210,
                    OtherChannelId = channel.OtherChannels.Id
                }, invoice.Current.Id));
            }
            // The sale, then the payment: the channel takes the money and the debtor is cleared.
            Assert.Equal(new[] { "Credit 3210 11810", "Debit 3210 " + channel.Code }, Posted(invoice.Current.Id, DocumentTypes.Invoice).Last());
        }

        private static string[] Lines(Dallanix.Data.Handlers.BookOfAccountMongoHandler book, JournalEntry entry)
        {
            // FindBookOfAccount is called with 1 and the entry Id. Each line becomes, for example,
            // "Debit 3210 11810": "0.##" drops trailing zeros, so 3210.00 prints as 3210 and
            // 3210.50 as 3210.5. Sorting makes the comparison independent of the stored line
            // order, and Credit lines sort before Debit lines.
            return book.FindBookOfAccount(1, entry.Id).Select(l => l.DebitCredit + " " + l.Value.ToString("0.##") + " " + l.ChartOfAccount.Code).OrderBy(l => l).ToArray();
        }

        /// <summary>
        /// The lines of each approved system entry of a document, oldest entry first.
        /// </summary>
        private string[][] Posted(long id, DocumentTypes type)
        {
            using (var container = _servers.Request())
            {
                var book = (Dallanix.Data.Handlers.BookOfAccountMongoHandler)container.Resolve<Dallanix.Data.Interfaces.IBookOfAccountMongoHandler>();
                // Only approved system entries for this document Id and type are kept, so entries
                // set to Void drop out. ToList runs the query before Lines makes further lookups
                // for each entry.
                return container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == id && j.ReferenceDocumentType == type && j.IsSystemDocument && j.Status == JournalEntryStatus.Approved)
                    .OrderBy(j => j.Id).ToList().Select(j => Lines(book, j)).ToArray();
            }
        }

        private static DocumentModel<T, MongoDocument> From<T>(DocumentModel<T, MongoDocument> model, long referenceId, DocumentTypes referenceType) where T : class, IDocument
        {
            // The list is replaced, not appended to, so the model links to exactly one source. The
            // same instance is returned so the call can wrap Model inline.
            model.Current.DocumentReferences = new List<DocumentReference> { new DocumentReference { ReferenceId = referenceId, ReferenceDocumentType = referenceType, Type = DocumentReferenceTypes.Reference } };
            return model;
        }

        private DocumentModel<Invoice, MongoDocument> CreateInvoice(long contactId)
        {
            // Every invoice from this helper has the same 3,210 body, a single line named
            // "Service" and the status WaitingForPayment.
            var invoice = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, contactId, "Service");
            using (var container = _servers.Request())
            {
                // After this returns, the model holds the stored Id, serial and body id that later
                // tests read.
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, invoice));
            }
            return invoice;
        }

        /// <summary>
        /// A batch document's body: one line for each invoice it covers.
        /// </summary>
        private static DocumentModel<T, MongoDocument> Batch<T>(T current, long contactId, params DocumentModel<Invoice, MongoDocument>[] invoices) where T : class, IDocument
        {
            // Model's single-line body is replaced below; its header figures are scaled by the
            // number of invoices.
            var model = Model(current, contactId, "Batch");
            // With two invoices this sets 6,000 on each of the three header fields, then 420 VAT,
            // and a body total of 6,420.
            model.Current.SubTotal = model.Current.TotalAfterDiscount = model.Current.VatableAmount = 3000 * invoices.Length;
            model.Current.VATValue = model.Current.VatAmount = 210 * invoices.Length;
            model.CurrentJson.Total = 3210 * invoices.Length;
            // One line per invoice carries its Id and serial. The fixed per-invoice figures match
            // what CreateInvoice produced: 3,000 + 210 = 3,210.
            model.CurrentJson.ProductItems = invoices.Select(i => new ProductItem
            {
                DocumentId = i.Current.Id,
                DocumentSerial = i.Current.DocumentSerial,
                DocumentType = DocumentTypes.Invoice,
                DocumentGrandTotal = 3210,
                DocumentVat = 210,
                DocumentExemptAmount = 0,
                DocumentVatableAmount = 3000,
                DocumentTotalWithoutVat = 3000,
                Total = 3210
            }).ToList();
            return model;
        }

        [Fact]
        public void ABatchBillingNoteOverTwoInvoicesLinksBothAndTheirStatusFollows()
        {
            var contactId = CreateCustomer("Batch Billing Customer");
            var invoices = new[] { CreateInvoice(contactId), CreateInvoice(contactId) };
            // IsBatchDocument is set on the header before the batch create.
            var note = Batch(new BillingNote { IsBatchDocument = true }, contactId, invoices);
            using (var container = _servers.Request())
            {
                // Batch documents go through CreateUpdateBatchDocument rather than CreateUpdate.
                Assert.True(container.Resolve<BillingNoteLogic>().CreateUpdateBatchDocument(CreateUpdateMode.Create, note));
            }
            using (var container = _servers.Request())
            {
                // Billing notes take the BL prefix.
                Assert.StartsWith("BL202612", note.Current.DocumentSerial);
                // Only live references from this billing note are counted; references marked
                // deleted are left out.
                var links = container.Resolve<IDataHandler<DocumentReference>>().FindList(r => r.DocumentId == note.Current.Id && r.DocumentType == DocumentTypes.BillingNote && !r.IsDelete);
                // The invoices were created one after the other and the references are sorted by
                // Id, so both sequences are expected to be in the same order.
                Assert.Equal(invoices.Select(i => i.Current.Id), links.Select(r => r.ReferenceId).OrderBy(id => id));
                var ids = invoices.Select(i => i.Current.Id).ToList();
                // Both invoices the note covers are expected to be Completed.
                Assert.All(container.Resolve<IDataHandler<Invoice>>().FindList(i => ids.Contains(i.Id)), i => Assert.Equal(InvoiceStatus.Completed, i.Status));
            }
            // Billing notes post only when the company keeps them in its books (off for a new company).
            Assert.Empty(Posted(note.Current.Id, DocumentTypes.BillingNote));
        }

        [Fact]
        public void AQuotationConvertedToABillingNoteAndThatToAnInvoiceKeepsTheLinesAndTheSourcesFollow()
        {
            var contactId = CreateCustomer("Conversion Customer");
            var quotation = Model(new Quotation(), contactId, "Design");
            // The billing note carries one reference to a quotation; the Id it points at is set
            // once the quotation exists.
            var note = From(Model(new BillingNote(), contactId, "Design"), 0, DocumentTypes.Quotation);
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<QuotationLogic>().CreateUpdate(CreateUpdateMode.Create, quotation));
                // The quotation gets its Id only from the create just above, so the reference is
                // pointed at it here, before Upgrade reads it.
                note.Current.DocumentReferences.Single().ReferenceId = quotation.Current.Id;
                // Upgrade creates the note from its referenced source.
                Assert.True(container.Resolve<BillingNoteLogic>().Upgrade(note));
            }
            // The invoice is built from the stored note, whose Id was filled in by the Upgrade
            // above.
            var invoice = From(Model(new Invoice(), contactId, "Design"), note.Current.Id, DocumentTypes.BillingNote);
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<InvoiceLogic>().Upgrade(invoice));
            }
            using (var container = _servers.Request())
            {
                // Each source in the chain is expected to change status: the quotation to
                // processed, the note to VoidedAndInvoice.
                Assert.Equal(QuotationStatus.processed, container.Resolve<IDataHandler<Quotation>>().Find(q => q.Id == quotation.Current.Id).Status);
                Assert.Equal(BillingNoteStatus.VoidedAndInvoice, container.Resolve<IDataHandler<BillingNote>>().Find(b => b.Id == note.Current.Id).Status);
                var stored = container.Resolve<IDataHandler<Invoice>>().Find(i => i.Id == invoice.Current.Id);
                Assert.StartsWith("IV202612", stored.DocumentSerial);
                // The line name "Design" is expected to reach the stored invoice's body.
                Assert.Equal("Design", container.Resolve<IMongoDataHandler<MongoDocument, IMongoDBContext>>().FindDocument(new ObjectId(stored.DocumentId)).ProductItems.Single().Name);
                var link = container.Resolve<IDataHandler<DocumentReference>>().Find(r => r.DocumentId == stored.Id && r.DocumentType == DocumentTypes.Invoice && !r.IsDelete);
                // The invoice's reference is expected to carry the billing note's serial, not only
                // its Id.
                Assert.Equal(note.Current.DocumentSerial, link.ReferenceDocumentSerial);
            }
        }

        [Fact]
        public void AReceivableInvoiceIsNumberedWithItsOwnPrefixAndBecomesATaxInvoice()
        {
            var contactId = CreateCustomer("Receivable Customer");
            var receivable = Model(new ReceivableInvoice(), contactId, "Rent");
            using (var container = _servers.Request())
            {
                // The receivable invoice is created directly, with no source document.
                Assert.True(container.Resolve<ReceivableInvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, receivable));
            }
            // Receivable invoices take the RI prefix.
            Assert.StartsWith("RI202612", receivable.Current.DocumentSerial);
            // Its compiler has no rules: a receivable invoice posts nothing until it becomes a tax invoice.
            Assert.Empty(Posted(receivable.Current.Id, DocumentTypes.ReceivableInvoice));
            // The tax invoice is made from the receivable invoice through its reference.
            var invoice = From(Model(new Invoice(), contactId, "Rent"), receivable.Current.Id, DocumentTypes.ReceivableInvoice);
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<InvoiceLogic>().Upgrade(invoice));
            }
            using (var container = _servers.Request())
            {
                // The receivable invoice is expected to end as Upgraded.
                Assert.Equal(ReceivableInvoiceStatus.Upgraded, container.Resolve<IDataHandler<ReceivableInvoice>>().Find(r => r.Id == receivable.Current.Id).Status);
            }
            // The invoice made from it posts a single sale entry with the same lines as a plain
            // invoice.
            Assert.Equal(new[] { "Credit 210 21200", "Credit 3000 42100", "Debit 3210 11810" }, Posted(invoice.Current.Id, DocumentTypes.Invoice).Single());
        }

        [Fact]
        public void ACashInvoiceMadeFromAQuotationIsPostedPaidAndAnotherVoided()
        {
            var contactId = CreateCustomer("Cash Customer");
            var quotation = Model(new Quotation(), contactId, "Goods");
            // Status is left unset on this model, unlike the invoice made below.
            var fromQuotation = Model(new CashInvoice(), contactId, "Goods");
            // This cash invoice is created directly and is set to Valid in the next request; the
            // test expects it to post nothing.
            var voided = Model(new CashInvoice { Status = CashInvoiceStatus.Create }, contactId, "Goods");
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<QuotationLogic>().CreateUpdate(CreateUpdateMode.Create, quotation));
                // The cash invoice is created by Upgrade from the quotation, not by CreateUpdate.
                Assert.True(container.Resolve<CashInvoiceLogic>().Upgrade(From(fromQuotation, quotation.Current.Id, DocumentTypes.Quotation)));
                Assert.True(container.Resolve<CashInvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, voided));
            }
            using (var container = _servers.Request())
            {
                // The payment is taken one day after Day.
                Assert.True(container.Resolve<IPayableDocumentService<CashInvoice>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day.AddDays(1), AmountCollected = 3210 }, fromQuotation.Current.Id));
                Assert.True(container.Resolve<CashInvoiceLogic>().ChangeStatus(new Dictionary<long, Enum> { { voided.Current.Id, CashInvoiceStatus.Valid } }));
            }
            Assert.StartsWith("CI202612", fromQuotation.Current.DocumentSerial);
            // Two entries, oldest first: the sale on creation, then the payment clearing the
            // debtor.
            Assert.Equal(new[]
            {
                new[] { "Credit 210 21200", "Credit 3000 42100", "Debit 3210 11810" },
                new[] { "Credit 3210 11810", "Debit 3210 11100" }
            }, Posted(fromQuotation.Current.Id, DocumentTypes.CashInvoice));
            // Posted keeps only approved entries, so the one set to Valid is expected to have
            // none.
            Assert.Empty(Posted(voided.Current.Id, DocumentTypes.CashInvoice));
        }

        [Fact]
        public void ABatchReceiptOverTwoInvoicesPaidInCashClearsTheirDebtors()
        {
            var contactId = CreateCustomer("Batch Receipt Customer");
            // Both invoices are created inline, and the receipt's body gets one line per invoice.
            var receipt = Batch(new Receipt { IsBatchDocument = true }, contactId, CreateInvoice(contactId), CreateInvoice(contactId));
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<ReceiptLogic>().CreateUpdateBatchDocument(CreateUpdateMode.Create, receipt));
            }
            using (var container = _servers.Request())
            {
                // 6,420 covers both invoices in a single payment.
                Assert.True(container.Resolve<IPayableDocumentService<Receipt>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day.AddDays(5), AmountCollected = 6420 }, receipt.Current.Id));
            }
            // Single means the batch receipt has one approved system entry: the combined payment,
            // with no separate entry for its creation.
            Assert.Equal(new[] { "Credit 6420 11810", "Debit 6420 11100" }, Posted(receipt.Current.Id, DocumentTypes.Receipt).Single());
        }

        [Fact]
        public void AReceiptMadeFromAnInvoiceLinksItAndItsPaymentClearsTheDebtor()
        {
            var contactId = CreateCustomer("Receipt Customer");
            var invoice = CreateInvoice(contactId);
            var receipt = From(Model(new Receipt(), contactId, "Service"), invoice.Current.Id, DocumentTypes.Invoice);
            using (var container = _servers.Request())
            {
                // Upgrade creates the receipt from the invoice named in its reference.
                Assert.True(container.Resolve<ReceiptLogic>().Upgrade(receipt));
            }
            using (var container = _servers.Request())
            {
                Assert.StartsWith("RE202612", receipt.Current.DocumentSerial);
                // The status the invoice is expected to take once its receipt exists.
                Assert.Equal(InvoiceStatus.CreditNoteReceived, container.Resolve<IDataHandler<Invoice>>().Find(i => i.Id == invoice.Current.Id).Status);
                // The invoice has its receipt: a second one is refused.
                Assert.Throws<FlowAdvanceException>(() => container.Resolve<ReceiptLogic>().Upgrade(From(Model(new Receipt(), contactId, "Service"), invoice.Current.Id, DocumentTypes.Invoice)));
                // The payment runs in the same request, after the rejected second receipt.
                Assert.True(container.Resolve<IPayableDocumentService<Receipt>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day.AddDays(2), AmountCollected = 3210 }, receipt.Current.Id));
            }
            // A receipt made from an invoice is expected to post only its payment, since the
            // invoice already booked the sale.
            Assert.Equal(new[] { "Credit 3210 11810", "Debit 3210 11100" }, Posted(receipt.Current.Id, DocumentTypes.Receipt).Single());
        }

        [Fact]
        public void AnAwaitingReceiptEditedIsPostedOnceAndDeletedIsNoLongerPosted()
        {
            // A receipt with no source, created with the Awaiting status.
            var receipt = Model(new Receipt { Status = ReceiptStatus.Awaiting }, CreateCustomer("Awaiting Customer"), "Advance");
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<ReceiptLogic>().CreateUpdate(CreateUpdateMode.Create, receipt));
            }
            using (var container = _servers.Request())
            {
                // The stored header is loaded so the update carries the stored Id and DocumentId.
                var stored = container.Resolve<IDataHandler<Receipt>>().Find(r => r.Id == receipt.Current.Id);
                // The header and body are both changed to three units: 3 x 1,500 = 4,500, 7% gives
                // 315, and 4,500 + 315 = 4,815.
                stored.SubTotal = stored.TotalAfterDiscount = stored.VatableAmount = 4500;
                stored.VATValue = stored.VatAmount = 315;
                // The body is re-read from Mongo and edited in place so the update keeps the same
                // line.
                var detail = container.Resolve<IMongoDataHandler<MongoDocument, IMongoDBContext>>().FindDocument(new ObjectId(stored.DocumentId));
                detail.ProductItems.Single().Quantity = 3;
                detail.ProductItems.Single().Total = 4500;
                detail.Total = 4815;
                // Update mode with the stored entity rewrites the existing receipt.
                Assert.True(container.Resolve<ReceiptLogic>().CreateUpdate(CreateUpdateMode.Update, new DocumentModel<Receipt, MongoDocument> { Current = stored, CurrentJson = detail }));
            }
            // Single means the edit left one approved entry, at the new 4,815; this receipt posts
            // the whole amount to 43000 with no separate VAT line.
            Assert.Equal(new[] { "Credit 4815 43000", "Debit 4815 11810" }, Posted(receipt.Current.Id, DocumentTypes.Receipt).Single());
            using (var container = _servers.Request())
            {
                // Deleting the receipt is expected to leave no approved entry.
                Assert.True(container.Resolve<ReceiptLogic>().Delete(new List<long> { receipt.Current.Id }));
            }
            Assert.Empty(Posted(receipt.Current.Id, DocumentTypes.Receipt));
        }

        [Fact]
        public void ACreditNoteAgainstAnInvoiceIsLinkedAndPostedAndOneDatedBeforeItIsRefused()
        {
            var contactId = CreateCustomer("Credit Note Customer");
            var invoice = CreateInvoice(contactId);
            // Builds a credit note against the invoice, published on the given day; each call
            // makes a new model.
            Func<DateTime, DocumentModel<CreditNote, MongoDocument>> note = day =>
            {
                var model = From(Model(new CreditNote(), contactId, "Service"), invoice.Current.Id, DocumentTypes.Invoice);
                // The reason code is sent as the enum's name.
                model.CurrentJson.IssueReasonCode = IssueReasonCreditNote.Adjust.ToString();
                model.CurrentJson.PublishedOn = day;
                using (var container = _servers.Request())
                {
                    // The invoice's line, as the client sends it back.
                    model.CurrentJson.ProductItems.Single().Id = container.Resolve<IMongoDataHandler<MongoDocument, IMongoDBContext>>().FindDocument(new ObjectId(invoice.Current.DocumentId)).ProductItems.Single().Id;
                }
                return model;
            };
            // The day before the invoice.
            var early = note(Day.AddDays(-1));
            using (var container = _servers.Request())
            {
                // A credit note dated before its invoice is refused with FlowAdvanceException.
                Assert.Throws<FlowAdvanceException>(() => container.Resolve<CreditNoteLogic>().Upgrade(early));
            }
            var credit = note(Day);
            using (var container = _servers.Request())
            {
                // The same credit note dated on the invoice's own day is accepted.
                Assert.True(container.Resolve<CreditNoteLogic>().Upgrade(credit));
            }
            using (var container = _servers.Request())
            {
                // Credit notes take the CN prefix.
                Assert.StartsWith("CN202612", credit.Current.DocumentSerial);
                // Only the live reference from this credit note is read; it must point at the
                // invoice.
                Assert.Equal(invoice.Current.Id, container.Resolve<IDataHandler<DocumentReference>>().Find(r => r.DocumentId == credit.Current.Id && r.DocumentType == DocumentTypes.CreditNote && !r.IsDelete).ReferenceId);
                // The status the test expects the invoice to take once it has a credit note.
                Assert.Equal(InvoiceStatus.BillingNoteCreated, container.Resolve<IDataHandler<Invoice>>().Find(i => i.Id == invoice.Current.Id).Status);
            }
            // The reverse of the sale: 3,000 and 210 are debited, and 3,210 is credited to 11800,
            // not the 11810 the sale debited.
            Assert.Equal(new[] { "Credit 3210 11800", "Debit 210 21200", "Debit 3000 44000" }, Posted(credit.Current.Id, DocumentTypes.CreditNote).Single());
        }

        private DocumentModel<CreditNote, MongoDocument> CreateCreditNote(string customer, ContactGroups group = ContactGroups.Corporation)
        {
            // Each call makes its own customer and invoice, then a credit note on Day against that
            // invoice.
            var contactId = CreateCustomer(customer, group);
            var invoice = CreateInvoice(contactId);
            var credit = From(Model(new CreditNote(), contactId, "Service"), invoice.Current.Id, DocumentTypes.Invoice);
            credit.CurrentJson.IssueReasonCode = IssueReasonCreditNote.Adjust.ToString();
            using (var container = _servers.Request())
            {
                // The line Id is copied from the invoice's body, as in the credit-note builder
                // above.
                credit.CurrentJson.ProductItems.Single().Id = container.Resolve<IMongoDataHandler<MongoDocument, IMongoDBContext>>().FindDocument(new ObjectId(invoice.Current.DocumentId)).ProductItems.Single().Id;
                // The returned model holds the credit note's stored Id and serial and its single
                // reference to the invoice.
                Assert.True(container.Resolve<CreditNoteLogic>().Upgrade(credit));
            }
            return credit;
        }

        /// <summary>
        /// A member of company 1 with every permission but one: the profile reads one character per module.
        /// </summary>
        private void AddMember(string userName, ModulePermissionAdvance withheld)
        {
            // The string holds one character per permission, 100 in all. The withheld permission's
            // enum value is used as the index, so a value of 5 turns character 5 to '0'. A value
            // of 100 or more would throw.
            var permission = new string('1', 100).ToCharArray();
            permission[(int)withheld] = '0';
            using (var container = _servers.Request())
            {
                // Save is expected to fill user.Id, which the company link on the next line uses.
                var user = new User { UserName = userName, Email = userName, IsActive = 1 };
                container.Resolve<IDataHandler<User>>().Save(CreateUpdateMode.Create, new[] { user });
                // Links the user to company 1 with the edited permission string.
                container.Resolve<IDataHandler<CompanyUser>>().Save(CreateUpdateMode.Create, new[] { new CompanyUser { CompanyId = 1, UserId = user.Id, RoleId = 2, Permission = new string(permission), PackageId = 1, PackageStatus = PackageStatus.WAIT_CONFIRMED } });
            }
        }

        [Fact]
        public void AMemberWhoMayViewOnlyOwnCreditNotesDoesNotSeeTheOwners()
        {
            // The credit note is created by the owner.
            var credit = CreateCreditNote("Own Credit Notes Customer");
            // Every permission but viewing all credit notes.
            AddMember("credit.clerk@example.com", ModulePermissionAdvance.CreditNoteViewDoc);
            Func<string, IEnumerable<long>> listed = userName =>
            {
                // The listing runs as the named member, so that member's permissions apply.
                using (var container = _servers.Request(userName))
                {
                    return container.Resolve<CreditNoteLogic>().FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 100 }).List.Select(d => d.RecordId).ToList();
                }
            };
            // The clerk lacks the view permission, so the owner's credit note must not be listed.
            Assert.DoesNotContain(credit.Current.Id, listed("credit.clerk@example.com"));
            // The same query run by the owner does list it, which shows the row exists.
            Assert.Contains(credit.Current.Id, listed("owner@example.com"));
        }

        [Fact]
        public void AMemberWhoMayNotSeeOtherMembersInvoicesDoesNotSeeTheOwners()
        {
            // The invoice is created by the owner.
            var invoice = CreateInvoice(CreateCustomer("Own Invoices Customer"));
            // Every permission but seeing other members' records.
            AddMember("invoice.clerk@example.com", ModulePermissionAdvance.SEE_OTHER_MEMBER);
            Func<string, IEnumerable<long>> listed = userName =>
            {
                using (var container = _servers.Request(userName))
                {
                    // The page must hold every invoice the shared fixture has collected, or the
                    // owner's check could miss the row.
                    return container.Resolve<InvoiceLogic>().FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 1000 }).List.Select(d => d.RecordId).ToList();
                }
            };
            // The clerk lacks only the permission to see other members' records, so the owner's
            // invoice is hidden from the clerk.
            Assert.DoesNotContain(invoice.Current.Id, listed("invoice.clerk@example.com"));
            Assert.Contains(invoice.Current.Id, listed("owner@example.com"));
        }

        [Fact]
        public void ACreditNoteRefundedInCashIsPaidOutOfCash()
        {
            var credit = CreateCreditNote("Cash Refund Customer");
            using (var container = _servers.Request())
            {
                // The full 3,210 is refunded four days after Day.
                Assert.True(container.Resolve<IPayableDocumentService<CreditNote>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day.AddDays(4), AmountCollected = 3210 }, credit.Current.Id));
            }
            // Last is the refund entry; it moves 3,210 back out of 11100 against the 11800 the
            // credit note credited.
            Assert.Equal(new[] { "Credit 3210 11100", "Debit 3210 11800" }, Posted(credit.Current.Id, DocumentTypes.CreditNote).Last());
        }

        [Fact]
        public void ACreditNoteRefundedByCardIsPostedOnceToTheCard()
        {
            var credit = CreateCreditNote("Card Refund Customer");
            using (var container = _servers.Request())
            {
                // The refund is made by card, four days after Day.
                Assert.True(container.Resolve<IPayableDocumentService<CreditNote>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.CreditCardPaid, DateNow = Day.AddDays(4), AmountCollected = 3210 }, credit.Current.Id));
            }
            // The card refund is credited to 21610; it is the last entry, and the full 3,210 sits
            // on one line.
            Assert.Equal(new[] { "Credit 3210 21610", "Debit 3210 11800" }, Posted(credit.Current.Id, DocumentTypes.CreditNote).Last());
        }

        [Fact]
        public void ACreditNoteRefundedFromPettyCashIsPostedOnceOutOfThePettyCash()
        {
            var credit = CreateCreditNote("Petty Cash Refund Customer");
            ChartOfAccountTreeResult pettyCash;
            using (var container = _servers.Request())
            {
                // OpenPettyCash returns the new account, whose Code and PettyCash.Id are used
                // below.
                pettyCash = BankingTests.OpenPettyCash(container, "Refund desk");
            }
            using (var container = _servers.Request())
            {
                // PettyCashId picks which petty-cash account pays the refund.
                Assert.True(container.Resolve<IPayableDocumentService<CreditNote>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.PettyCash, DateNow = Day.AddDays(4), AmountCollected = 3210, PettyCashId = pettyCash.PettyCash.Id }, credit.Current.Id));
            }
            // The credit goes to the petty-cash account's own code.
            Assert.Equal(new[] { "Credit 3210 " + pettyCash.Code, "Debit 3210 11800" }, Posted(credit.Current.Id, DocumentTypes.CreditNote).Last());
        }

        [Fact]
        public void ACreditNoteRefundedByAnyMethodToAContactOfTheOtherGroupCreditsItsWithholding()
        {
            ChartOfAccountTreeResult pettyCash, channel;
            using (var container = _servers.Request())
            {
                // One petty-cash account serves every method in the loop; its Id is passed to each
                // payment.
                pettyCash = BankingTests.OpenPettyCash(container, "Withholding desk");
            }
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<Logics.OtherChannelsLogic>();
                var coa = new ChartOfAccount { OtherChannels = new OtherChannels { Name = "Refund QR", Channel = PaymentChannelsType.BurTP, Type = OtherChannelsType.Deposit } };
                coa.ParentId = logic.FindCharOfAccountFolder(coa);
                coa.Code = logic.GetAvailableChartOfAccountCode(coa.ParentId.Value);
                // The channel account is created once and its Id is passed to each payment, as the
                // petty-cash Id is.
                channel = logic.CreateChartOfAccount(coa);
            }
            // Each method with the account its refund is credited to (a transfer to no bank account of the company falls back to 11300).
            foreach (var refund in new[] { Tuple.Create(PaymentMethod.PettyCash, pettyCash.Code), Tuple.Create(PaymentMethod.OtherChannel, channel.Code), Tuple.Create(PaymentMethod.CreditCardPaid, "21610"), Tuple.Create(PaymentMethod.ChequePaid, "21710"), Tuple.Create(PaymentMethod.BankTransfer, "11300"), Tuple.Create(PaymentMethod.Cash, "11100") })
            {
                // Each method gets its own customer in the Others group and its own credit note,
                // so each refund is checked alone.
                var credit = CreateCreditNote("Other Group " + refund.Item1 + " Customer", ContactGroups.Others);
                using (var container = _servers.Request())
                {
                    // 3,110 is paid and 100 is withheld, 3,210 in all. Every payment carries all
                    // the account ids, and each method uses the one that applies to it.
                    Assert.True(container.Resolve<IPayableDocumentService<CreditNote>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = refund.Item1, DateNow = Day.AddDays(4), AmountCollected = 3110, AmountWithheld = 100, ChequeDate = Day, TransferBankAccountId = 0, PettyCashId = pettyCash.PettyCash.Id, OtherChannelId = channel.OtherChannels.Id }, credit.Current.Id));
                }
                // For every method, the 100 withheld goes to 21410, the 3,110 to that method's
                // account, and the full 3,210 is debited to 11800.
                Assert.Equal(new[] { "Credit 100 21410", "Credit 3110 " + refund.Item2, "Debit 3210 11800" }, Posted(credit.Current.Id, DocumentTypes.CreditNote).Last());
            }
        }

        [Fact]
        public void ACreditNoteAndItsRefundReadTheCreditNoteWordingAndItsInvoiceCountsIt()
        {
            var credit = CreateCreditNote("Worded Credit Customer");
            // The credit note's single reference holds the invoice's Id.
            var invoiceId = credit.Current.DocumentReferences.Single().ReferenceId;
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<IPayableDocumentService<CreditNote>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day.AddDays(4), AmountCollected = 3210 }, credit.Current.Id));
            }
            using (var container = _servers.Request())
            {
                // System entries are kept in any status and read in creation order, so the list
                // holds the credit note's entry and then its refund's.
                var entries = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == credit.Current.Id && j.ReferenceDocumentType == DocumentTypes.CreditNote && j.IsSystemDocument).OrderBy(j => j.Id).Select(j => j.DescriptionForeign).ToList();
                Assert.Equal(new[] { "Credit note " + credit.Current.DocumentSerial + " -  ", "Credit note refund for Service -  " + credit.Current.DocumentSerial }, entries);
                // Set back to draft, the invoice with its credit note is offered no partial receipt.
                Assert.True(container.Resolve<InvoiceLogic>().ChangeStatus(new Dictionary<long, Enum> { { invoiceId, InvoiceStatus.Draft } }));
            }
            using (var container = _servers.Request())
            {
                var invoice = container.Resolve<IDataHandler<Invoice>>().Find(i => i.Id == invoiceId);
                var body = container.Resolve<IMongoDataHandler<MongoDocument, IMongoDBContext>>().FindDocument(new ObjectId(invoice.DocumentId));
                // The action sheet is built from the stored invoice, its body and the documents
                // that refer to it, which include the credit note.
                var sheet = new InvoiceActionSheet(container.Resolve<ICurrentProfile>(), invoice, body, null, container.Resolve<IDocumentReferenceService>().GetReferringByMe(invoice).ToList()).GetSheet();
                // A full receipt is still offered, but the partial receipt is not.
                Assert.Contains(FA.UpgradeToReceipt, sheet);
                Assert.DoesNotContain(FA.UpgradeToReceiptPartials, sheet);
            }
        }

        [Fact]
        public void TheGeneralLedgerWorkbookNamesTheVoucherTypeOfACreditNote()
        {
            var credit = CreateCreditNote("Exported Credit Customer");
            using (var container = _servers.Request())
            {
                var export = container.Resolve<BookOfAccountExportLogic>();
                // The export is limited to the leaf account with code 11800 and to the credit
                // note's serial as the search text.
                export.SetQuery((int)container.Resolve<ChartOfAccountLogic>().GetLeafNodes().Single(c => c.Code == "11800").Id, credit.Current.DocumentSerial, 1, 100, false, null);
                // Item1 of the export result is what the workbook opens; the "en" argument asks
                // for the English export.
                using (var workbook = new ExcelPackage(export.GetExcelFile("en").Item1))
                {
                    // Entries start on row 8; column D holds the description, column I the voucher type.
                    var sheet = workbook.Workbook.Worksheets.Single();
                    // Rows are read from 8 to the sheet's last row: with the last row at 12, the
                    // range is 8 to 12, five rows. Single requires exactly one row with the credit
                    // note's description.
                    var row = Enumerable.Range(8, sheet.Dimension.End.Row - 7).Single(r => sheet.Cells[r, 4].Value as string == "Credit note " + credit.Current.DocumentSerial + " -  ");
                    // Column 9 is column I.
                    Assert.Equal("Credit note", sheet.Cells[row, 9].Value);
                }
            }
        }

        [Fact]
        public void ACashInvoiceIsDescribedAsOneAndItsCollectionAsItsPayment()
        {
            var cashInvoice = Model(new CashInvoice { Status = CashInvoiceStatus.Create }, CreateCustomer("Worded Cash Customer"), "Counter goods");
            // The body's contact name becomes the ending of each entry description.
            cashInvoice.CurrentJson.ContactName = "Worded Cash Customer";
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<CashInvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, cashInvoice));
            }
            using (var container = _servers.Request())
            {
                // The cash invoice is paid on the day it was published.
                Assert.True(container.Resolve<IPayableDocumentService<CashInvoice>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day, AmountCollected = 3210 }, cashInvoice.Current.Id));
                var entries = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == cashInvoice.Current.Id && j.ReferenceDocumentType == DocumentTypes.CashInvoice && j.IsSystemDocument).OrderBy(j => j.Id).Select(j => j.DescriptionForeign).ToList();
                var serial = cashInvoice.Current.DocumentSerial;
                // The sale entry reads "Cash invoice" and the collection reads "Invoice payment",
                // both with the serial and contact name.
                Assert.Equal(new[] { "Cash invoice " + serial + " - Worded Cash Customer", "Invoice payment " + serial + " - Worded Cash Customer" }, entries);
            }
        }

        [Fact]
        public void AnInvoiceNotOnCreditIsDescribedAsACashInvoice()
        {
            var invoice = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, CreateCustomer("Counter Customer"), "Counter sale");
            // NotCredit is the case under test: the invoice is not sold on credit.
            invoice.CurrentJson.CreditType = CreditTypes.NotCredit;
            invoice.CurrentJson.ContactName = "Counter Customer";
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, invoice));
                // The invoice is created and paid in the same request.
                Assert.True(container.Resolve<IPayableDocumentService<Invoice>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day, AmountCollected = 3210 }, invoice.Current.Id));
                var entries = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == invoice.Current.Id && j.ReferenceDocumentType == DocumentTypes.Invoice && j.IsSystemDocument).OrderBy(j => j.Id).Select(j => j.DescriptionForeign).ToList();
                // The serial is read from storage, though Create also fills it on the model.
                var serial = container.Resolve<IDataHandler<Invoice>>().Find(i => i.Id == invoice.Current.Id).DocumentSerial;
                // Both the sale and its payment carry the "Cash invoice" description.
                Assert.Equal(new[] { "Cash invoice " + serial + " - Counter Customer", "Cash invoice " + serial + " - Counter Customer" }, entries);
            }
        }

        /// <summary>
        /// Pays a document in cash, sets it back to unpaid, then pays it again: the set-back voids the
        /// payment's entry (the voided entry and its reversal) and the second payment posts it again.
        /// </summary>
        private void PaidSetBackAndPaidAgain<T>(long id, DocumentTypes type, Func<Nancy.TinyIoc.TinyIoCContainer, bool> setBack) where T : class, IPayableDocument
        {
            // The same payment is used both times, so the second posting can be compared line for
            // line with the first.
            var payment = new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day.AddDays(6), AmountCollected = 3210 };
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<IPayableDocumentService<T>>().UpdateReceivePayment(payment, id));
            }
            // Snapshot of the approved entries after the first payment; its last element is the
            // payment.
            var paid = Posted(id, type);
            using (var container = _servers.Request())
            {
                // The delegate runs in its own request and must return true.
                Assert.True(setBack(container));
                // Exactly two void system entries are expected: the voided payment entry and its
                // reversal.
                Assert.Equal(2, container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == id && j.ReferenceDocumentType == type && j.IsSystemDocument && j.Status == JournalEntryStatus.Void).Count());
            }
            // After the set-back, the approved entries are the snapshot without its last element,
            // the payment.
            Assert.Equal(paid.Take(paid.Length - 1), Posted(id, type));
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<IPayableDocumentService<T>>().UpdateReceivePayment(payment, id));
            }
            // The second payment is expected to restore the exact same lines as the snapshot.
            Assert.Equal(paid, Posted(id, type));
        }

        [Fact]
        public void APaidCashInvoiceSetBackToUnpaidHasItsPaymentVoidedAndIsPaidAgain()
        {
            var cash = Model(new CashInvoice { Status = CashInvoiceStatus.Create }, CreateCustomer("Cash Reset Customer"), "Goods");
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<CashInvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, cash));
            }
            // For a cash invoice, Active is the status that sets it back to unpaid.
            PaidSetBackAndPaidAgain<CashInvoice>(cash.Current.Id, DocumentTypes.CashInvoice,
                c => c.Resolve<CashInvoiceLogic>().ChangeStatus(new Dictionary<long, Enum> { { cash.Current.Id, CashInvoiceStatus.Active } }));
        }

        [Fact]
        public void AVoidedCashInvoiceBroughtBackIsPostedAgainAndItsPaymentClearsIt()
        {
            var cash = Model(new CashInvoice { Status = CashInvoiceStatus.Create }, CreateCustomer("Cash Void Back Customer"), "Goods");
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<CashInvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, cash));
            }
            // Valid and then Active, each in its own request: the invoice is voided and then
            // brought back.
            foreach (var status in new[] { CashInvoiceStatus.Valid, CashInvoiceStatus.Active })
            {
                using (var container = _servers.Request())
                {
                    Assert.True(container.Resolve<CashInvoiceLogic>().ChangeStatus(new Dictionary<long, Enum> { { cash.Current.Id, status } }));
                }
            }
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<IPayableDocumentService<CashInvoice>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day.AddDays(1), AmountCollected = 3210 }, cash.Current.Id));
            }
            // Only the sale posted after it came back and the payment are approved; Posted drops
            // the entries voided along the way.
            Assert.Equal(new[]
            {
                new[] { "Credit 210 21200", "Credit 3000 42100", "Debit 3210 11810" },
                new[] { "Credit 3210 11810", "Debit 3210 11100" }
            }, Posted(cash.Current.Id, DocumentTypes.CashInvoice));
        }

        [Fact]
        public void ACashInvoiceCreatedAndPaidInTheRequestThatSetsAnotherBackIsPostedInFull()
        {
            var contactId = CreateCustomer("Same Request Cash Customer");
            // This invoice is paid in one request and set back in the next.
            var setBack = Model(new CashInvoice { Status = CashInvoiceStatus.Create }, contactId, "Goods");
            var next = Model(new CashInvoice { Status = CashInvoiceStatus.Create }, contactId, "Goods");
            var payment = new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day.AddDays(1), AmountCollected = 3210 };
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<CashInvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, setBack));
                // The payment runs in the same request as the create.
                Assert.True(container.Resolve<IPayableDocumentService<CashInvoice>>().UpdateReceivePayment(payment, setBack.Current.Id));
            }
            // One request compiles the set-back, then the new invoice's sale and its payment.
            using (var container = _servers.Request())
            {
                // The set-back, the new create and its payment all run in one container, in this
                // order.
                Assert.True(container.Resolve<CashInvoiceLogic>().ChangeStatus(new Dictionary<long, Enum> { { setBack.Current.Id, CashInvoiceStatus.Active } }));
                Assert.True(container.Resolve<CashInvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, next));
                Assert.True(container.Resolve<IPayableDocumentService<CashInvoice>>().UpdateReceivePayment(payment, next.Current.Id));
            }
            // The new cash invoice's sale and payment are both posted in full, despite the
            // set-back earlier in the same request.
            Assert.Equal(new[]
            {
                new[] { "Credit 210 21200", "Credit 3000 42100", "Debit 3210 11810" },
                new[] { "Credit 3210 11810", "Debit 3210 11100" }
            }, Posted(next.Current.Id, DocumentTypes.CashInvoice));
        }

        [Fact]
        public void AnInvoiceCreatedAndPaidInTheRequestThatSetsAnotherBackIsPostedInFull()
        {
            var contactId = CreateCustomer("Same Request Invoice Customer");
            var setBack = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, contactId, "Delivery");
            var next = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, contactId, "Delivery");
            // Both invoices take the payment on the invoice itself.
            setBack.CurrentJson.CreditType = next.CurrentJson.CreditType = CreditTypes.CashOrBankingService;
            var payment = new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day.AddDays(3), AmountCollected = 3210 };
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, setBack));
                Assert.True(container.Resolve<IPayableDocumentService<Invoice>>().UpdateReceivePayment(payment, setBack.Current.Id));
            }
            // One request compiles the set-back, then the new invoice's sale and its payment.
            using (var container = _servers.Request())
            {
                // For an invoice, WaitingReceipt is the set-back status.
                Assert.True(container.Resolve<InvoiceLogic>().ChangeStatus(new Dictionary<long, Enum> { { setBack.Current.Id, InvoiceStatus.WaitingReceipt } }));
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, next));
                Assert.True(container.Resolve<IPayableDocumentService<Invoice>>().UpdateReceivePayment(payment, next.Current.Id));
            }
            // As with the cash invoice, the new invoice posts its sale and payment in full.
            Assert.Equal(new[]
            {
                new[] { "Credit 210 21200", "Credit 3000 42100", "Debit 3210 11810" },
                new[] { "Credit 3210 11810", "Debit 3210 11100" }
            }, Posted(next.Current.Id, DocumentTypes.Invoice));
        }

        [Fact]
        public void APaidReceiptSetBackToUnpaidHasItsPaymentVoidedAndIsPaidAgain()
        {
            var contactId = CreateCustomer("Receipt Reset Customer");
            // The receipt is made from a fresh invoice of the same customer.
            var receipt = From(Model(new Receipt(), contactId, "Service"), CreateInvoice(contactId).Current.Id, DocumentTypes.Invoice);
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<ReceiptLogic>().Upgrade(receipt));
            }
            // For a receipt, APPROVED is the set-back status.
            PaidSetBackAndPaidAgain<Receipt>(receipt.Current.Id, DocumentTypes.Receipt,
                c => c.Resolve<ReceiptLogic>().ChangeStatus(new Dictionary<long, Enum> { { receipt.Current.Id, ReceiptStatus.APPROVED } }));
        }

        [Fact]
        public void APaidInvoiceSetBackToWaitingReceiptHasItsPaymentVoidedAndIsPaidAgain()
        {
            var invoice = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, CreateCustomer("Invoice Reset Customer"), "Delivery");
            // CashOrBankingService is needed so the invoice can be paid directly.
            invoice.CurrentJson.CreditType = CreditTypes.CashOrBankingService;
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, invoice));
            }
            // WaitingReceipt sets the paid invoice back.
            PaidSetBackAndPaidAgain<Invoice>(invoice.Current.Id, DocumentTypes.Invoice,
                c => c.Resolve<InvoiceLogic>().ChangeStatus(new Dictionary<long, Enum> { { invoice.Current.Id, InvoiceStatus.WaitingReceipt } }));
        }

        [Fact]
        public void APaidCreditNoteSetBackToUnpaidHasItsRefundVoidedAndIsPaidAgain()
        {
            var credit = CreateCreditNote("Credit Reset Customer");
            // Unpaid sets the refunded credit note back; the helper's cash payment is the refund
            // here.
            PaidSetBackAndPaidAgain<CreditNote>(credit.Current.Id, DocumentTypes.CreditNote,
                c => c.Resolve<CreditNoteLogic>().ChangeStatus(new Dictionary<long, Enum> { { credit.Current.Id, CreditNoteStatus.Unpaid } }));
        }

        [Fact]
        public void AVoidedDebitNoteIsNoLongerPosted()
        {
            var contactId = CreateCustomer("Debit Note Customer");
            var debit = Model(new DebitNote(), contactId, "Extra");
            // As with credit notes, the reason code is sent as the enum's name.
            debit.CurrentJson.IssueReasonCode = IssueReasonDebitNote.Adjust.ToString();
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<DebitNoteLogic>().CreateUpdate(CreateUpdateMode.Create, debit));
            }
            // Debit notes take the DN prefix.
            Assert.StartsWith("DN202612", debit.Current.DocumentSerial);
            // A debit note posts exactly one approved entry on creation.
            Assert.Single(Posted(debit.Current.Id, DocumentTypes.DebitNote));
            using (var container = _servers.Request())
            {
                // Void is applied through ChangeStatus.
                Assert.True(container.Resolve<DebitNoteLogic>().ChangeStatus(new Dictionary<long, Enum> { { debit.Current.Id, DebitNoteStatus.Void } }));
            }
            // After the void, no approved entry remains.
            Assert.Empty(Posted(debit.Current.Id, DocumentTypes.DebitNote));
        }

        [Fact]
        public void AnInvoiceWithAStockProductLineIsPostedToSalesRevenue()
        {
            var contactId = CreateCustomer("Stock Customer");
            long productId;
            using (var container = _servers.Request())
            {
                // CreateUpdate with Add returns the new product, whose Id the invoice line will
                // carry.
                productId = container.Resolve<IProductService>().CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Stock, ProductCode = "SKU-SALE", Name = "Boxed goods" }, null).Id;
                // An opening stock of 10 units at 500 each is recorded for the product.
                container.Resolve<IProductInventoryLogic>().UpdateDeleteBroughtForward(CreateUpdateMode.Add, new StockCard { ProductId = productId, Date = new DateTime(2026, 1, 1), Quantity = 10, UnitPrice = 500 });
            }
            var invoice = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, contactId, "Boxed goods");
            // The body line points at the product by Id and is typed Stock.
            invoice.CurrentJson.ProductItems.Single().Id = productId;
            invoice.CurrentJson.ProductItems.Single().Type = ProductTypes.Stock;
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, invoice));
            }
            // A stock line's 3,000 is expected on 41100, where the service lines above use 42100.
            Assert.Equal(new[] { "Credit 210 21200", "Credit 3000 41100", "Debit 3210 11810" }, Posted(invoice.Current.Id, DocumentTypes.Invoice).Single());
        }

        [Fact]
        public void APackTypedOnAnInvoiceOfARestoredCompanyStaysAPackAndIsPostedAlsoOnceTheCompanyKeepsItsOwnBooks()
        {
            var contactId = CreateCustomer("Restored Company Customer");
            using (var container = _servers.Request())
            {
                // A company restored to the old product keeps no books of its own (MigrateHelper.RestoreData).
                var company = container.Resolve<ICurrentProfile>().Company;
                // The change is saved through the company handler in Modify mode.
                company.IsAdvance = false;
                container.Resolve<IDataHandler<Company>>().Save(CreateUpdateMode.Modify, company);
            }
            var typed = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, contactId, "Gift basket");
            typed.CurrentJson.ProductItems.Single().Type = ProductTypes.Pack;
            long hamper;
            // The finally block restores the company even when an assertion inside fails, so later
            // tests in the shared fixture still see a company that keeps its own books.
            try
            {
                using (var container = _servers.Request())
                {
                    // The typed Pack line is sold while the company keeps no books of its own.
                    Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, typed));
                    // A Pack product stored while the company is restored.
                    hamper = container.Resolve<IProductService>().CreateUpdate(CreateUpdateMode.Add, new ProductList { Type = ProductTypes.Pack, ProductCode = "SKU-HAMPER", Name = "Hamper" }, null).Id;
                }
            }
            finally
            {
                using (var container = _servers.Request())
                {
                    // Its first migration task makes it keep its own books again.
                    container.Resolve<MigrateHelper>().AddMigrationTask(MigrationTypes.Products);
                }
            }
            // The model's line type is checked after the create.
            Assert.Equal(ProductTypes.Pack, typed.CurrentJson.ProductItems.Single().Type);
            // The typed pack is posted as a stock line would be, to 41100.
            Assert.Equal(new[] { "Credit 210 21200", "Credit 3000 41100", "Debit 3210 11810" }, Posted(typed.Current.Id, DocumentTypes.Invoice).Single());

            // The pack stored then, with no sales account, is sold as a service.
            var stored = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, contactId, "Hamper");
            // The line points at the stored Hamper product by Id only; its type is left unset.
            stored.CurrentJson.ProductItems.Single().Id = hamper;
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, stored));
            }
            // This sale is posted to 42100, the account the service lines above use.
            Assert.Equal(new[] { "Credit 210 21200", "Credit 3000 42100", "Debit 3210 11810" }, Posted(stored.Current.Id, DocumentTypes.Invoice).Single());
        }
    }
}
