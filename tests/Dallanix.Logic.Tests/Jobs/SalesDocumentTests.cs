using System;
using System.Collections.Generic;
using System.Linq;
using Core.Interface;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using MongoDB.Bson;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    [Collection("servers")]
    public class SalesDocumentTests
    {
        private static readonly DateTime Day = new DateTime(2026, 12, 14);

        private readonly Servers _servers;

        public SalesDocumentTests(Servers servers)
        {
            _servers = servers;
        }

        private long CreateCustomer(string name)
        {
            using (var container = _servers.Request())
            {
                return container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact
                {
                    ContactType = ContactTypes.Customer,
                    ContactGroup = ContactGroups.Corporation,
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
            current.SubTotal = 3000;
            current.TotalAfterDiscount = 3000;
            current.VatableAmount = 3000;
            current.VATValue = 210;
            current.VatAmount = 210;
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
                    VatableAmount = 3000,
                    Total = 3210,
                    ProductItems = new List<ProductItem> { new ProductItem { Name = item, Quantity = 2, PricePerUnit = 1500, Total = 3000, VatRate = 7, IsVat = true } }
                }
            };
        }

        [Fact]
        public void AQuotationCreatedIsListedWithItsSerialAndItsDetailIsKept()
        {
            var contactId = CreateCustomer("Quotation Customer");
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<QuotationLogic>();
                var first = Model(new Quotation(), contactId, "Consulting");
                var second = Model(new Quotation(), contactId, "Consulting");
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Create, first));
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Create, second));

                var listed = logic.FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 100 }).List;

                var row = listed.Single(d => d.RecordId == first.Current.Id);
                Assert.StartsWith("QT202612", row.DocumentSerial);
                Assert.Equal(3210m, ((DocumentResult)row).Total);
                Assert.False(first.Current.IsDelete);
                Assert.NotEqual(row.DocumentSerial, listed.Single(d => d.RecordId == second.Current.Id).DocumentSerial);
                var detail = container.Resolve<IMongoDataHandler<MongoDocument, IMongoDBContext>>().FindDocument(new ObjectId(first.Current.DocumentId));
                Assert.Equal(row.DocumentSerial, detail.DocumentSerial);
                Assert.Equal("Consulting", detail.ProductItems.Single().Name);
            }
        }

        [Fact]
        public void AnInvoiceIsPostedToTheLedgerAndACashPaymentMakesItPaid()
        {
            var contactId = CreateCustomer("Invoice Customer");
            var invoice = Model(new Invoice { Status = InvoiceStatus.WaitingForPayment }, contactId, "Delivery");
            // Paid on the invoice, not on credit (a credit invoice is paid through a receipt made from it).
            invoice.CurrentJson.CreditType = CreditTypes.CashOrBankingService;
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<InvoiceLogic>().CreateUpdate(CreateUpdateMode.Create, invoice));
            }
            using (var container = _servers.Request())
            {
                var paid = container.Resolve<IPayableDocumentService<Invoice>>().UpdateReceivePayment(new PaymentModel
                {
                    PaymentMethod = PaymentMethod.Cash,
                    DateNow = Day.AddDays(3),
                    AmountCollected = 3210
                }, invoice.Current.Id);

                Assert.True(paid);
                var stored = container.Resolve<IDataHandler<Invoice>>().Find(i => i.Id == invoice.Current.Id);
                Assert.Equal(InvoiceStatus.Paid, stored.Status);
                Assert.Equal(RuleCompileStatus.COMPILED, stored.RuleCompileStatus);

                // The sale is booked on the invoice date, the payment on the day it was taken.
                var entries = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == invoice.Current.Id && j.IsSystemDocument).ToList();
                var book = (Dallanix.Data.Handlers.BookOfAccountMongoHandler)container.Resolve<Dallanix.Data.Interfaces.IBookOfAccountMongoHandler>();
                var sale = entries.Single(j => j.DocumentDate == Day);
                var payment = entries.Single(j => j.DocumentDate == Day.AddDays(3));
                // The payment clears the debtor the sale booked (11810), with no rounding line.
                Assert.Equal(new[] { "Credit 210 21200", "Credit 3000 42100", "Debit 3210 11810" }, Lines(book, sale));
                Assert.Equal(new[] { "Credit 3210 11810", "Debit 3210 11100" }, Lines(book, payment));
            }
        }

        private static string[] Lines(Dallanix.Data.Handlers.BookOfAccountMongoHandler book, JournalEntry entry)
        {
            return book.FindBookOfAccount(1, entry.Id).Select(l => l.DebitCredit + " " + l.Value.ToString("0.##") + " " + l.ChartOfAccount.Code).OrderBy(l => l).ToArray();
        }
    }
}
