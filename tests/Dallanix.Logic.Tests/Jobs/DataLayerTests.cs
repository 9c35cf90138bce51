using System;
using System.Collections.Generic;
using System.Linq;
using Core.Interface;
using Dallanix.Data;
using Dallanix.Data.Model;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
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
        private static readonly DateTime Day = new DateTime(2026, 11, 9);

        private readonly Servers _servers;

        public DataLayerTests(Servers servers)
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
                var links = container.Resolve<IDataHandler<DocumentReference>>().FindList(r => r.DocumentId == receipt.Current.Id && r.DocumentType == DocumentTypes.Receipt && !r.IsDelete);
                Assert.Equal(invoices.Select(i => i.Current.Id).OrderBy(id => id), links.Select(r => r.ReferenceId).OrderBy(id => id));
                var ids = invoices.Select(i => i.Current.Id).ToList();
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
                var coa = new ChartOfAccount { BankAccount = new BankAccount { BankId = 1, AccountName = "Sales", AccountNumber = "777-0-00001-1", AccountType = (int)BankAccountType.Saving, Branch = "Silom" } };
                coa.ParentId = logic.FindCharOfAccountFolder(coa);
                coa.Code = logic.GetAvailableChartOfAccountCode(coa.ParentId.Value);
                node = logic.CreateChartOfAccount(coa);
            }
            using (var container = _servers.Request())
            {
                // The body the client sends back: the account as listed, with the bank details changed.
                var stored = container.Resolve<IDataHandler<ChartOfAccount>>().Find(a => a.Id == node.Id);
                var body = JsonConvert.DeserializeObject<ChartOfAccount>(JsonConvert.SerializeObject(stored, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
                body.BankAccount = new BankAccount { Id = node.BankAccount.Id, BankId = 1, AccountName = "Sales", AccountNumber = "777-0-00009-9", AccountType = (int)BankAccountType.Saving, Branch = "Sathorn" };
                var edited = container.Resolve<BankAccountLogic>().UpdateChartOfAccount(node.Id, body);
                Assert.Equal(node.Code, edited.Code);
            }
            using (var container = _servers.Request())
            {
                var account = container.Resolve<IDataHandler<ChartOfAccount>>().Find(a => a.Id == node.Id);
                var bank = container.Resolve<IDataHandler<BankAccount>>().Find(b => b.Id == node.BankAccount.Id);
                Assert.Equal("Sathorn", bank.Branch);
                Assert.Equal("777-0-00009-9", bank.AccountNumber);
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
    }
}
