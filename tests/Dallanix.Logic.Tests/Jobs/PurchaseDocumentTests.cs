/*
 * Integration tests drive purchase orders, purchases, expenses and withholding-tax certificates
 * through document logic resolved from a per-request container. They then read back the stored
 * rows, the Mongo bodies and the journal entries. Helpers build the inputs: Supplier makes a
 * vendor contact, and Body and Totals fill a 1,000 line with 7% VAT (1,070 in all) on the body and
 * on the row. CreatedPurchase and CreatedExpense save those inputs. Postings turns a document's
 * system journal entries into (system code, side, value) tuples, so ledger lines can be compared
 * by value. Most tests write in one container scope and check in a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers;
using Core.Interface;
using Dallanix.Data;
using Dallanix.Data.Model;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Logics;
using Dallanix.Logic.Logics.Documents;
using Dallanix.Logic.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    /// <summary>
    /// The tests join the xUnit "servers" collection, so they share one Servers instance and do not
    /// run in parallel with other tests in that collection.
    /// </summary>
    [Collection("servers")]
    public class PurchaseDocumentTests
    {
        /// <summary>
        /// Every container scope opened below comes from this shared Servers object; no other state
        /// is kept between tests.
        /// </summary>
        private readonly Servers _servers;

        public PurchaseDocumentTests(Servers servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// Creates a new vendor contact in the given group and returns its id. Each test passes its
        /// own name, so its documents can be told apart by contact. The group decides which
        /// withholding code a later payment or certificate credits: 121 for Juristic, 122 for
        /// Personal and Others, as the tests below expect.
        /// </summary>
        private long Supplier(string name, ContactGroups group)
        {
            using (var container = _servers.Request())
            {
                // The contact is built in Create mode, and the id is read from the returned
                // contact before the scope is disposed.
                return container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact
                {
                    ContactType = ContactTypes.Vendor,
                    ContactGroup = group,
                    NameLocal = name,
                    CompanyTaxId = "0105500000011"
                }).Id;
            }
        }

        [Fact]
        public void APurchaseOrderForASupplierIsListed()
        {
            // The supplier is made in its own scope before the order's scope opens.
            var supplier = Supplier("PO Supplier", ContactGroups.Juristic);
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<IDocumentLogic<IDocumentModel<PurchaseOrder, MongoDocument>>>();
                // The order has an empty relational row and a Mongo body that carries the contact,
                // the date, a total of 1070 and no lines.
                var order = new DocumentModel<PurchaseOrder, MongoDocument>
                {
                    Current = new PurchaseOrder(),
                    CurrentJson = new MongoDocument { ContactId = supplier, PublishedOn = DateTime.Today, Total = 1070, ProductItems = new List<ProductItem>() }
                };
                // CreateUpdate fills order.Current in place; the assertion below reads the new Id
                // from it.
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Create, order));

                // Only the first page of 50 is read, so the new order must be listed within it.
                var listed = logic.FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 50 }).List;

                // The match on RecordId, ContactId and Total ties the listed row back to both the
                // relational row and the Mongo body that were saved.
                Assert.Contains(listed, d => d.RecordId == order.Current.Id && d.ContactId == supplier && d.Total == 1070);
            }
        }

        [Fact]
        public void AnExpenseIsFiledUnderTheSharedNoGroupCategoryAndListed()
        {
            var supplier = Supplier("Expense Supplier", ContactGroups.Juristic);
            using (var container = _servers.Request())
            {
                // The expense logic is resolved by its own interface and used through the generic
                // document interface for CreateUpdate and FindResultBy.
                var logic = container.Resolve<IExpenseLogic>() as IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>>;
                var expense = new DocumentModel<ExpenseList, MongoDocument>
                {
                    Current = new ExpenseList(),
                    CurrentJson = new MongoDocument { ContactId = supplier, PublishedOn = DateTime.Today, Total = 535, ProductItems = new List<ProductItem>() }
                };
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Create, expense));

                // The expense body names no category, so the saved expense must point at the
                // shared category named "NoGroup".
                var noGroup = container.Resolve<IDataHandler<ExpenseCategory>>().Find(c => c.Name == "NoGroup" && c.IsShare);
                Assert.Equal(noGroup.Id, expense.Current.ExpenseCategoryId);
                // The shared category must also be reported as an existing name by the category
                // service.
                Assert.True(container.Resolve<IExpenseCategoryService>().IsCategoryNameExists("NoGroup"));
                Assert.Contains(logic.FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 50 }).List, d => d.RecordId == expense.Current.Id);
            }
        }

        [Fact]
        public void ExpensesSavedUnderOneCategoryNameMakeOneCategory()
        {
            var supplier = Supplier("Category Supplier", ContactGroups.Juristic);
            using (var container = _servers.Request())
            {
                // The company id comes from the current profile, so the rows carry the same
                // company as the logic that reads them later.
                var company = container.Resolve<ICurrentProfile>().Company.Id;
                var bodies = container.Resolve<IMongoDataHandler<MongoDocument, IMongoDBContext>>();
                // The concrete ExpenseLogic is resolved to reach the overload that takes a list of
                // expenses. Each expense gets its own Mongo body, and the single ObjectId from
                // SaveDocument is stored as a string in DocumentId.
                Assert.True(container.Resolve<ExpenseLogic>().CreateUpdate(CreateUpdateMode.Create, new[] { "Gardening", " gardening ", "Catering" }
                    .Select(name => new ExpenseList { CompanyId = company, ContactId = supplier, ExpenseCategory = new ExpenseCategory { Name = name },
                        DocumentId = bodies.SaveDocument(new MongoDocument { ContactId = supplier, ProductItems = new List<ProductItem>() }).Single().ToString() }).ToList()));
            }
            using (var container = _servers.Request())
            {
                // Three names go in, but only two categories come out. " gardening ", with its
                // spaces and lower case, folds into "Gardening" instead of making a third
                // category.
                Assert.Equal(2, container.Resolve<IDataHandler<ExpenseCategory>>().FindList(c => c.Name == "Gardening" || c.Name == "Catering").Count);
                var gardening = container.Resolve<IExpenseCategoryService>().FindCategories(null).Single(c => c.Name == "Gardening");
                // The two names that folded together give the Gardening category two expenses;
                // FindByCategoryId is given a null second argument.
                Assert.Equal(2, container.Resolve<IExpenseLogic>().FindByCategoryId(gardening.Id, null).Count);
            }
        }

        [Fact]
        public void AWithholdingTaxCertificateIsStoredWithItsTaxDocumentAndPosted()
        {
            // A Personal supplier makes the withheld 30 land on code 122 in the expected postings
            // below.
            var supplier = Supplier("WHT Supplier", ContactGroups.Personal);
            // The id is kept outside the scope so that later scopes and Postings can look the
            // certificate up.
            long id;
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<IDocumentLogic<IDocumentModel<WithholdingTax, TaxDocument>>>();
                // Worked numbers: 1000 at a 3% rate withholds 30 and leaves 970 net. The header
                // totals (1000 and 30) and the single item agree with these numbers.
                var certificate = new DocumentModel<WithholdingTax, TaxDocument>
                {
                    Current = new WithholdingTax(),
                    CurrentJson = new TaxDocument
                    {
                        ContactId = supplier,
                        PublishedOn = DateTime.Today,
                        Total = 1000,
                        TotalTaxWithheld = 30,
                        WithholdingTaxItems = new List<WithholdingTaxItem>
                        {
                            new WithholdingTaxItem { TaxAmount = 1000, TaxRate = 3, Withheld = 30, Total = 970 }
                        }
                    }
                };
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Create, certificate));
                id = certificate.Current.Id;
            }

            using (var container = _servers.Request())
            {
                // The relational row is read in a new scope, and its DocumentId string is turned
                // back into the ObjectId of the Mongo body.
                var stored = container.Resolve<IDataHandler<WithholdingTax>>().Find(w => w.Id == id);
                var body = container.Resolve<IMongoDataHandler<TaxDocument, IMongoDBContext>>().FindDocument(new ObjectId(stored.DocumentId));

                Assert.Equal(supplier, stored.ContactId);
                Assert.False(stored.IsDelete);
                // A newly created certificate is stored as Invoiced, and its posting rules are
                // marked COMPILED.
                Assert.Equal(WithholdingTaxStatus.Invoiced, stored.Status);
                Assert.Equal(RuleCompileStatus.COMPILED, stored.RuleCompileStatus);
                Assert.Equal(30, body.TotalTaxWithheld);
                Assert.Equal(970, body.WithholdingTaxItems.Single().Total);
            }
            // The lines balance: the debit of 1000 on 117 equals the credit of 970 on 100 plus the
            // credit of 30 on 122. Tuples compare by value, so Assert.Equal checks the three lines
            // in code order.
            Assert.Equal(new[] { Tuple.Create(100, FinancialTransactionType.Credit, 970m), Tuple.Create(117, FinancialTransactionType.Debit, 1000m), Tuple.Create(122, FinancialTransactionType.Credit, 30m) },
                Postings(id, DocumentTypes.WithholdingTax).OrderBy(l => l.Item1));

            using (var container = _servers.Request())
            {
                // The delete hands the rules an empty body, which they read with no error.
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<WithholdingTax, TaxDocument>>>().Delete(new List<long> { id }));
                // The status is only required not to be ERROR, since the delete runs the rules
                // again against an empty body.
                Assert.NotEqual(RuleCompileStatus.ERROR, container.Resolve<IDataHandler<WithholdingTax>>().Find(w => w.Id == id).RuleCompileStatus);
                // Every system journal entry that refers to the certificate must be marked DELETE
                // after the delete.
                Assert.All(container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == id && j.ReferenceDocumentType == DocumentTypes.WithholdingTax), j => Assert.Equal(JournalEntryStatus.DELETE, j.Status));
            }
        }

        /// <summary>
        /// Saves a purchase that is waiting for payment, with a body holding only the total and no
        /// lines, and returns the id that CreateUpdate wrote into the model. The bool result of
        /// CreateUpdate is not checked here.
        /// </summary>
        private long Purchase(long supplier, decimal total)
        {
            using (var container = _servers.Request())
            {
                var purchase = new DocumentModel<Purchase, MongoDocument>
                {
                    Current = new Purchase { Status = PurchaseStatus.WaitingForPayment },
                    CurrentJson = new MongoDocument { ContactId = supplier, PublishedOn = DateTime.Today, Total = total, ProductItems = new List<ProductItem>() }
                };
                container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().CreateUpdate(CreateUpdateMode.Create, purchase);
                return purchase.Current.Id;
            }
        }

        /// <summary>
        /// Pays a purchase in cash within its own scope. The rate is set to 3 only when something
        /// is withheld; otherwise it stays null. For example, PayInCash(p, 970, 30) sends a rate of
        /// 3 for a 1000 purchase, because 970 + 30 = 1000.
        /// </summary>
        private bool PayInCash(long purchase, decimal collected, decimal withheld)
        {
            using (var container = _servers.Request())
            {
                return container.Resolve<IPayableDocumentService<Purchase>>().UpdateReceivePayment(new PaymentModel
                {
                    PaymentMethod = PaymentMethod.Cash,
                    DateNow = DateTime.Now,
                    AmountCollected = collected,
                    AmountWithheld = withheld,
                    WithholdingTax = withheld > 0 ? 3 : (decimal?)null
                }, purchase);
            }
        }

        [Fact]
        public void APurchasePaidInCashIsPaidAndItsEntriesGoWhenItIsDeleted()
        {
            var purchase = Purchase(Supplier("Purchase Supplier", ContactGroups.Juristic), 535);

            // Paying the full 535 with nothing withheld should settle the purchase in one step.
            Assert.True(PayInCash(purchase, 535, 0));

            using (var container = _servers.Request())
            {
                var stored = container.Resolve<IDataHandler<Purchase>>().Find(p => p.Id == purchase);
                Assert.Equal(PurchaseStatus.Paid, stored.Status);
                Assert.Equal(PaymentMethod.Cash, stored.MethodPayment);
                // Collected holds the amount that was paid, here the whole 535.
                Assert.Equal(535, stored.Collected);
                // The delete runs in the same scope as the read, after the paid state has been
                // checked.
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().Delete(new List<long> { purchase }));
            }
            using (var container = _servers.Request())
            {
                var entries = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == purchase && j.ReferenceDocumentType == DocumentTypes.Purchase && j.IsSystemDocument);
                // NotEmpty proves that the cash payment did post entries, so the Assert.All check
                // below has entries to test.
                Assert.NotEmpty(entries);
                Assert.All(entries, j => Assert.Equal(JournalEntryStatus.DELETE, j.Status));
            }
        }
        /// <summary>
        /// The lines of the system journal entries that the rules posted for a document, as
        /// (system account code, 0 for an account without one, debit or credit, value).
        /// </summary>
        private List<Tuple<int, FinancialTransactionType, decimal>> Postings(long documentId, DocumentTypes documentType)
        {
            using (var container = _servers.Request())
            {
                // Only system entries are collected; Postings keeps their ids and does not filter
                // on status, so lines from voided entries are still returned.
                var entries = container.Resolve<IDataHandler<JournalEntry>>()
                    .FindList(j => j.ReferenceId == documentId && j.ReferenceDocumentType == documentType && j.IsSystemDocument).Select(j => j.Id).ToList();
                // Maps each account of company 1 to its system code. If an account has several
                // SystemChartOfAccount rows, GroupBy keeps only the first one's code, so
                // ToDictionary never sees a duplicate key.
                var systemCodes = container.Resolve<IDataHandler<SystemChartOfAccount>>().FindList(c => c.CompanyId == 1)
                    .GroupBy(c => c.ChartOfAccountId).ToDictionary(g => g.Key, g => g.First().SystemCode);
                // The book lines live in the GL Mongo context and are matched by journal entry id.
                // An empty id list matches no lines, so a document with no entries yields an empty
                // list.
                return container.Resolve<IMongoDataHandler<BookOfAccount, IGLMongoDBContext>>()
                    .FindDocument(Builders<BookOfAccount>.Filter.In(b => b.JournalEntryId, entries))
                    .Select(b => Tuple.Create(systemCodes.ContainsKey(b.ChartOfAccountId) ? systemCodes[b.ChartOfAccountId] : 0, b.DebitCredit, b.Value)).ToList();
            }
        }

        [Fact]
        public void TheTaxWithheldFromAPurchasePaymentIsCreditedByTheSuppliersGroup()
        {
            // Each pair is a contact group and the code its withholding credit is expected on:
            // Juristic goes to 121, while Personal and Others both go to 122.
            foreach (var group in new[] { Tuple.Create(ContactGroups.Juristic, 121), Tuple.Create(ContactGroups.Personal, 122), Tuple.Create(ContactGroups.Others, 122) })
            {
                // Each group gets its own supplier and a purchase of 1000, so the checks in one
                // pass of the loop never see the lines of another pass.
                var purchase = Purchase(Supplier("Withheld " + group.Item1, group.Item1), 1000);

                // 970 in cash plus 30 withheld settles the 1000; PayInCash sends a rate of 3
                // because the withheld amount is positive.
                Assert.True(PayInCash(purchase, 970, 30));

                using (var container = _servers.Request())
                {
                    var stored = container.Resolve<IDataHandler<Purchase>>().Find(p => p.Id == purchase);
                    Assert.Equal(30, stored.PaymentWithHeld);
                    Assert.Equal(3, stored.Tax);
                }
                var lines = Postings(purchase, DocumentTypes.Purchase);
                // The withheld 30 is credited on the code for the group, and the 970 in cash is
                // credited on 100.
                Assert.Contains(Tuple.Create(group.Item2, FinancialTransactionType.Credit, 30m), lines);
                Assert.Contains(Tuple.Create(100, FinancialTransactionType.Credit, 970m), lines);
            }
        }

        [Fact]
        public void APurchaseIsNotPaidByAnUnsupportedMethodNorPaidTwice()
        {
            var purchase = Purchase(Supplier("Refused Supplier", ContactGroups.Juristic), 200);

            using (var container = _servers.Request())
            {
                var payable = container.Resolve<IPayableDocumentService<Purchase>>();
                // Assert.Throws<Exception> needs the exception to be exactly of type Exception,
                // not a subclass, and to carry this message.
                var cheque = Assert.Throws<Exception>(() => payable.UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cheque, DateNow = DateTime.Now, AmountCollected = 200 }, purchase));
                Assert.Equal("Payment not support.", cheque.Message);
            }
            using (var container = _servers.Request())
            {
                // The refused cheque payment must leave the status unchanged, which is checked in
                // a new scope.
                Assert.Equal(PurchaseStatus.WaitingForPayment, container.Resolve<IDataHandler<Purchase>>().Find(p => p.Id == purchase).Status);
            }

            Assert.True(PayInCash(purchase, 200, 0));
            // Once the purchase has been paid, a second payment is refused with a status message
            // instead of posting again.
            var again = Assert.Throws<Exception>(() => PayInCash(purchase, 200, 0));
            Assert.Equal("This document status is unable to do payment.", again.Message);
        }

        [Fact]
        public void APurchasePaidByChequeCreditsTheChequesPaidAccount()
        {
            var purchase = Purchase(Supplier("Cheque Supplier", ContactGroups.Juristic), 300);
            using (var container = _servers.Request())
            {
                // ChequePaid needs a cheque number and date, unlike cash. The full 300 is credited
                // on code 125.
                Assert.True(container.Resolve<IPayableDocumentService<Purchase>>().UpdateReceivePayment(new PaymentModel
                {
                    PaymentMethod = PaymentMethod.ChequePaid, DateNow = DateTime.Now, AmountCollected = 300, ChequeNumber = "0001", ChequeDate = DateTime.Today
                }, purchase));
            }
            Assert.Contains(Tuple.Create(125, FinancialTransactionType.Credit, 300m), Postings(purchase, DocumentTypes.Purchase));
        }

        [Fact]
        public void APaidPurchaseSetBackToWaitingForPaymentHasItsPaymentVoided()
        {
            var purchase = Purchase(Supplier("Reset Supplier", ContactGroups.Juristic), 400);
            Assert.True(PayInCash(purchase, 400, 0));
            using (var container = _servers.Request())
            {
                // ChangeStatus takes a map from document id to any status enum, so several
                // documents could be moved in one call.
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().ChangeStatus(new Dictionary<long, Enum> { { purchase, PurchaseStatus.WaitingForPayment } }));
            }
            using (var container = _servers.Request())
            {
                // Payment entries are told apart from the purchase's own entry by their
                // DocumentType of PurchasesPayment.
                var payments = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == purchase && j.ReferenceDocumentType == DocumentTypes.Purchase && j.DocumentType == DocumentTypes.PurchasesPayment);
                Assert.NotEmpty(payments);
                // Setting the status back does not delete the payment entries; it marks them Void.
                Assert.All(payments, j => Assert.Equal(JournalEntryStatus.Void, j.Status));
            }
        }

        [Fact]
        public void ACertificateForAJuristicSupplierCreditsJuristicWithholdingTax()
        {
            var supplier = Supplier("Juristic WHT Supplier", ContactGroups.Juristic);
            var certificate = new DocumentModel<WithholdingTax, TaxDocument>
            {
                Current = new WithholdingTax(),
                CurrentJson = new TaxDocument
                {
                    ContactId = supplier, PublishedOn = DateTime.Today, Total = 2000, TotalTaxWithheld = 60,
                    WithholdingTaxItems = new List<WithholdingTaxItem> { new WithholdingTaxItem { TaxAmount = 2000, TaxRate = 3, Withheld = 60, Total = 1940 } }
                }
            };
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<WithholdingTax, TaxDocument>>>().CreateUpdate(CreateUpdateMode.Create, certificate));
            }
            Assert.Contains(Tuple.Create(121, FinancialTransactionType.Credit, 60m), Postings(certificate.Current.Id, DocumentTypes.WithholdingTax));
        }

        /// <summary>
        /// Fixed date for the bodies made by Body. It places their entries, invoices and filings in
        /// a known month.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 11, 20);

        /// <summary>
        /// Returns the id of the live account with the given code for company 1; deleted accounts
        /// are skipped.
        /// </summary>
        private long Account(string code)
        {
            using (var container = _servers.Request())
            {
                return container.Resolve<IDataHandler<ChartOfAccount>>().Find(c => c.CompanyId == 1 && c.Code == code && !c.IsDelete).Id;
            }
        }

        /// <summary>
        /// A body of 1,000 on one line with 7% VAT added, dated Day; the line (named apart from other
        /// tests' lines, as a name already used takes that product's accounts) is booked on the given account.
        /// </summary>
        private static MongoDocument Body(long supplier, string name, ProductItem line)
        {
            // The line passed in is changed in place and becomes the body's only line. Its booking
            // account, or its type, is set by the caller before the call.
            line.Name = name;
            line.Quantity = 1;
            line.PricePerUnit = 1000;
            line.Total = 1000;
            line.VatRate = 7;
            line.IsVat = true;
            // Worked numbers: a VatableAmount of 1000 at a VATRate of 7 gives 70 VAT, so the Total
            // is 1070. Totals puts the same figures on the relational row.
            return new MongoDocument { ContactId = supplier, PublishedOn = Day, IsVat = true, VATRate = 7, VatableAmount = 1000, Total = 1070, ProductItems = new List<ProductItem> { line } };
        }

        /// <summary>
        /// Puts the body's sums on the relational row and returns that same instance, so it can be
        /// used inside object initializers. The amounts are 1000 before VAT and 70 VAT.
        /// </summary>
        private static T Totals<T>(T current) where T : IDocument
        {
            current.SubTotal = 1000;
            current.TotalAfterDiscount = 1000;
            current.VatableAmount = 1000;
            current.VATValue = 70;
            current.VatAmount = 70;
            return current;
        }

        [Fact]
        public void AnItemPurchasedAgainIsPostedToTheAccountItsLineNames()
        {
            var supplier = Supplier("Repeat Purchase Supplier", ContactGroups.Juristic);
            // ToList runs the Select at once, so each purchase gets its own ProductItem from Body.
            // Account opens a scope of its own for each element.
            var purchases = Enumerable.Range(0, 2).Select(i => new DocumentModel<Purchase, MongoDocument>
            {
                Current = Totals(new Purchase { Status = PurchaseStatus.WaitingForPayment }),
                CurrentJson = Body(supplier, "Printer ink", new ProductItem { BuyChartOfAccountId = Account("53100") })
            }).ToList();
            using (var container = _servers.Request())
            {
                // Both purchases are created in order in one scope, so the first is saved before
                // the second looks up the item name.
                purchases.ForEach(p => Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().CreateUpdate(CreateUpdateMode.Create, p)));
            }
            // The first purchase made the item a product (a service with no purchase account of its own).
            Assert.Contains(Tuple.Create(1011, FinancialTransactionType.Debit, 1000m), Postings(purchases[1].Current.Id, DocumentTypes.Purchase));
        }

        [Fact]
        public void AnApprovedPurchaseIsOwedListedAndPaidOffAlsoWithItsSupplierInvoiceMatched()
        {
            // The purchase is created as Approved rather than waiting for payment.
            var purchase = new DocumentModel<Purchase, MongoDocument>
            {
                Current = Totals(new Purchase { Status = PurchaseStatus.Approved }),
                CurrentJson = Body(Supplier("Approved Purchase Supplier", ContactGroups.Juristic), "Toner", new ProductItem { BuyChartOfAccountId = Account("53100") })
            };
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().CreateUpdate(CreateUpdateMode.Create, purchase));
                // A supplier invoice is attached to the purchase at once; .Wait() blocks until the
                // async create ends.
                container.Resolve<ISupplierInvoiceLogic>().CreateUpdateAsync(CreateUpdateMode.Create, new SupplierInvoice { ReferenceDocumentType = DocumentTypes.Purchase, ReferenceDocumentId = purchase.Current.Id, DocumentSerial = "IV-7", DocumentDate = Day }).Wait();
            }
            // On creation the whole 1070, VAT included, is credited on code 131.
            Assert.Contains(Tuple.Create(131, FinancialTransactionType.Credit, 1070m), Postings(purchase.Current.Id, DocumentTypes.Purchase));
            using (var container = _servers.Request())
            {
                // The outstanding list is asked for a range that holds Day, so the unpaid purchase
                // shows up there.
                var outstanding = container.Resolve<IOutstandingDocumentLogic>()
                    .GetOutstandingPaymentsAsync(new SimpleQuery { Range = DataRange.YearNow, StartDate = Day, EndDate = Day }, System.Threading.CancellationToken.None).Result;
                // The listed item is cast to DocumentResult to read its Total, which is the full
                // 1070 owed.
                Assert.Equal(1070m, ((DocumentResult)outstanding.List.Single(d => d.RecordId == purchase.Current.Id && d.DocumentType == DocumentTypes.Purchase)).Total);
                Assert.True(container.Resolve<IPayableDocumentService<Purchase>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day, AmountCollected = 1070 }, purchase.Current.Id));
            }
            // Paying the 1070 in cash debits code 131 by the same amount and clears the credit
            // made on creation.
            Assert.Contains(Tuple.Create(131, FinancialTransactionType.Debit, 1070m), Postings(purchase.Current.Id, DocumentTypes.Purchase));
        }

        [Fact]
        public void ASupplierInvoiceIsMatchedToAPurchasePostedOnItsDate()
        {
            var supplier = Supplier("Invoiced Supplier", ContactGroups.Juristic);
            var purchase = new DocumentModel<Purchase, MongoDocument>
            {
                Current = Totals(new Purchase { Status = PurchaseStatus.WaitingForPayment }),
                CurrentJson = Body(supplier, "Copier paper", new ProductItem { BuyChartOfAccountId = Account("53100") })
            };
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().CreateUpdate(CreateUpdateMode.Create, purchase));
                // The journal entry is dated by the body's PublishedOn, which Body sets to Day,
                // not by the day the test runs.
                Assert.Equal(Day, container.Resolve<IDataHandler<JournalEntry>>().Find(j => j.ReferenceId == purchase.Current.Id && j.ReferenceDocumentType == DocumentTypes.Purchase).DocumentDate);
            }
            // Worked numbers: a debit of 1000 on 1011 plus a debit of 70 VAT on 118 balances the
            // credit of 1070 on 131.
            Assert.Equal(new[] { Tuple.Create(118, FinancialTransactionType.Debit, 70m), Tuple.Create(131, FinancialTransactionType.Credit, 1070m), Tuple.Create(1011, FinancialTransactionType.Debit, 1000m) },
                Postings(purchase.Current.Id, DocumentTypes.Purchase).OrderBy(l => l.Item1));

            using (var container = _servers.Request())
            {
                var logic = container.Resolve<ISupplierInvoiceLogic>();
                var invoice = logic.CreateUpdateAsync(CreateUpdateMode.Create, new SupplierInvoice { ReferenceDocumentType = DocumentTypes.Purchase, ReferenceDocumentId = purchase.Current.Id, DocumentSerial = "IV-1", DocumentDate = Day }).Result;
                // The invoice takes its VAT value of 70 from the purchase it refers to.
                Assert.Equal(70, invoice.VatValue);
                // The update gives only the id, the new serial and the date; the link to the
                // purchase must stay in place.
                logic.CreateUpdateAsync(CreateUpdateMode.Update, new SupplierInvoice { Id = invoice.Id, DocumentSerial = "IV-2", DocumentDate = Day }).Wait();
                // The filter picks the one purchase by its id and document type, so Single can be
                // used on the result.
                var query = new DocumentQuery
                {
                    Filter = new List<FilterOptions>
                    {
                        new FilterOptions { ColumnName = "Id", ColumnValue = purchase.Current.Id.ToString(), ColumnPredicateOperator = PredicateOperator.Equal },
                        new FilterOptions { ColumnName = "DocumentTypes", ColumnValue = ((int)DocumentTypes.Purchase).ToString(), ColumnPredicateOperator = PredicateOperator.Equal }
                    }
                };
                Assert.Equal("IV-2", logic.FindResultByAsync(query).Result.List.Single().SupplierInvoices.Single().DocumentSerial);
                // Attaching the invoice moves the purchase's SupplierInvoiceStatus to Match.
                Assert.Equal(SupplierInvoiceStatus.Match, container.Resolve<IDataHandler<Purchase>>().Find(p => p.Id == purchase.Current.Id).SupplierInvoiceStatus);

                // An id that is 1000 above the real one is expected not to exist, so the delete
                // returns false and nothing changes.
                Assert.False(logic.DeleteAsync(invoice.Id + 1000).Result);
                Assert.True(logic.DeleteAsync(invoice.Id).Result);
                // Deleting the invoice sends the purchase back to Waiting.
                Assert.Equal(SupplierInvoiceStatus.Waiting, container.Resolve<IDataHandler<Purchase>>().Find(p => p.Id == purchase.Current.Id).SupplierInvoiceStatus);
                // The status can be set to Match by hand even though no invoice is linked any
                // more, as the empty list below shows.
                Assert.True(logic.ChangeStatusAsync(purchase.Current.Id, DocumentTypes.Purchase, SupplierInvoiceStatus.Match).Result);
                Assert.Empty(logic.FindResultByAsync(query).Result.List.Single().SupplierInvoices);
            }
        }

        [Fact]
        public void APurchaseIsListedWithItsSupplierInvoiceStatusAndFiledOnceMatched()
        {
            var supplier = Supplier("Tax List Supplier", ContactGroups.Juristic);
            var purchases = new[] { "Binders", "Staples" }.Select(name => new DocumentModel<Purchase, MongoDocument>
            {
                Current = Totals(new Purchase { Status = PurchaseStatus.WaitingForPayment }),
                CurrentJson = Body(supplier, name, new ProductItem { BuyChartOfAccountId = Account("53100") })
            }).ToList();
            using (var container = _servers.Request())
            {
                purchases.ForEach(p => Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().CreateUpdate(CreateUpdateMode.Create, p)));
                var logic = container.Resolve<ISupplierInvoiceLogic>();
                // Only the first purchase gets an invoice, and that invoice is given the Open
                // status.
                logic.CreateUpdateAsync(CreateUpdateMode.Create, new SupplierInvoice { ReferenceDocumentType = DocumentTypes.Purchase, ReferenceDocumentId = purchases[0].Current.Id, DocumentSerial = "IV-9", DocumentDate = Day, Status = SupplierInvoiceStatus.Open }).Wait();
                // Reads the listed status of one purchase as an int, filtering by its id and the
                // purchase type.
                Func<long, int> listed = id => logic.FindResultByAsync(new DocumentQuery { Filter = new List<FilterOptions>
                {
                    new FilterOptions { ColumnName = "Id", ColumnValue = id.ToString(), ColumnPredicateOperator = PredicateOperator.Equal },
                    new FilterOptions { ColumnName = "DocumentTypes", ColumnValue = ((int)DocumentTypes.Purchase).ToString(), ColumnPredicateOperator = PredicateOperator.Equal }
                } }).Result.List.Single().Status;

                // Although its invoice was saved as Open, the first purchase is listed as Match;
                // the second, which has no invoice, is listed as None.
                Assert.Equal((int)SupplierInvoiceStatus.Match, listed(purchases[0].Current.Id));
                Assert.Equal((int)SupplierInvoiceStatus.None, listed(purchases[1].Current.Id));
                // The tax list for a filing date on the first of the following month contains the
                // matched purchase with its VAT of 70.
                Assert.Contains(container.Resolve<BatchTaxFilingLogic>().GetSupplierInvoiceListPurchase(new DateTime(2026, 12, 1)).List, d => d.RecordId == purchases[0].Current.Id && d.VatValue == 70);
            }
        }

        /// <summary>
        /// An expense of one 1,000 line debited to 53100, waiting for payment, saved for a juristic supplier.
        /// </summary>
        private DocumentModel<ExpenseList, MongoDocument> CreatedExpense(string supplierName, string item, ExpenseStatus status = ExpenseStatus.WaitingForPayment)
        {
            // The status can be overridden, for example with Draft. The line is booked through
            // ExpenseDebitId rather than BuyChartOfAccountId.
            var expense = new DocumentModel<ExpenseList, MongoDocument>
            {
                Current = Totals(new ExpenseList { Status = status }),
                CurrentJson = Body(Supplier(supplierName, ContactGroups.Juristic), item, new ProductItem { ExpenseDebitId = Account("53100") })
            };
            using (var container = _servers.Request())
            {
                // CreateUpdate fills expense.Current.Id in place, and callers read it from the
                // returned model.
                Assert.True(container.Resolve<IExpenseLogic>().CreateUpdate(CreateUpdateMode.Create, expense));
            }
            return expense;
        }

        [Fact]
        public void AnExpenseIsPostedWhenCreated()
        {
            var expense = CreatedExpense("Posted Expense Supplier", "Office cleaning");
            // An expense waiting for payment posts the same three lines as a purchase: a debit of
            // 1000 on 1011, a debit of 70 on 118 and a credit of 1070 on 131.
            Assert.Equal(new[] { Tuple.Create(118, FinancialTransactionType.Debit, 70m), Tuple.Create(131, FinancialTransactionType.Credit, 1070m), Tuple.Create(1011, FinancialTransactionType.Debit, 1000m) },
                Postings(expense.Current.Id, DocumentTypes.Expense).OrderBy(l => l.Item1));
        }

        [Fact]
        public void AnExpenseEntryAndItsCashPaymentReadTheExpenseWording()
        {
            var expense = CreatedExpense("Described Expense Supplier", "Pest control");
            using (var container = _servers.Request())
            {
                // The full 1070 is paid in cash, so both the expense entry and its payment entry
                // exist when the test reads them.
                Assert.True(container.Resolve<IPayableDocumentService<ExpenseList>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day, AmountCollected = 1070 }, expense.Current.Id));
                // Ordering by Id puts the entry made at creation ahead of the one made by the
                // payment, which matches the order of the expected strings.
                var entries = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == expense.Current.Id && j.ReferenceDocumentType == DocumentTypes.Expense).OrderBy(j => j.Id).ToList();
                var serial = container.Resolve<IDataHandler<ExpenseList>>().Find(e => e.Id == expense.Current.Id).DocumentSerial;
                // The body names no category and no contact name: the default category wording, an empty name.
                Assert.Equal(new[] { "Expense Expense -  " + serial, "Expense paid for Expense -  " + serial }, entries.Select(j => j.DescriptionForeign));
            }
        }

        [Fact]
        public void AnExpensePaidByTransferWithTaxWithheldIsPaid()
        {
            var expense = CreatedExpense("Transfer Expense Supplier", "Window cleaning");
            long bankAccount;
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<BankAccountLogic>();
                // A new savings bank account is set up under its chart-of-accounts folder with the
                // next free code in that folder. It has no system code, so Postings reports its
                // lines as 0.
                var coa = new ChartOfAccount { BankAccount = new BankAccount { BankId = 1, AccountName = "Payments", AccountNumber = "555-0-00001-1", AccountType = (int)BankAccountType.Saving } };
                coa.ParentId = logic.FindCharOfAccountFolder(coa);
                coa.Code = logic.GetAvailableChartOfAccountCode(coa.ParentId.Value);
                // The id of the bank account, not that of the chart account, is what the payment
                // below refers to.
                bankAccount = logic.CreateChartOfAccount(coa).BankAccount.Id;
            }
            using (var container = _servers.Request())
            {
                // Worked numbers: 1040 by transfer plus 30 withheld at 3% settles the 1070. The
                // same account id is passed both as BankAccountId and, cast to int, as
                // TransferBankAccountId.
                Assert.True(container.Resolve<IPayableDocumentService<ExpenseList>>().UpdateReceivePayment(new PaymentModel
                {
                    PaymentMethod = PaymentMethod.Transfer,
                    DateNow = Day.AddDays(5),
                    AmountCollected = 1040,
                    AmountWithheld = 30,
                    WithholdingTax = 3,
                    BankAccountId = bankAccount,
                    TransferBankAccountId = (int)bankAccount
                }, expense.Current.Id));
            }
            using (var container = _servers.Request())
            {
                var stored = container.Resolve<IDataHandler<ExpenseList>>().Find(e => e.Id == expense.Current.Id);
                Assert.Equal(ExpenseStatus.Paid, stored.Status);
                Assert.Equal(PaymentMethod.Transfer, stored.MethodPayment);
                Assert.Equal(30, stored.PaymentWithHeld);
            }
            var lines = Postings(expense.Current.Id, DocumentTypes.Expense);
            // The total of debits must equal the total of credits: 1070 on 131 against 30 on 121
            // plus 1040 on the bank account.
            Assert.Equal(lines.Where(l => l.Item2 == FinancialTransactionType.Debit).Sum(l => l.Item3), lines.Where(l => l.Item2 == FinancialTransactionType.Credit).Sum(l => l.Item3));
            Assert.Contains(Tuple.Create(131, FinancialTransactionType.Debit, 1070m), lines);
            Assert.Contains(Tuple.Create(121, FinancialTransactionType.Credit, 30m), lines);
            // The transfer is credited on the new bank account, which shows as code 0 because it
            // has no system code.
            Assert.Contains(Tuple.Create(0, FinancialTransactionType.Credit, 1040m), lines);
        }

        [Fact]
        public void APaidExpenseSetBackToPendingHasItsPaymentVoidedAndCanBePaidAgain()
        {
            var expense = CreatedExpense("Pending Expense Supplier", "Plant watering");
            // Each call opens its own scope and pays the full 1070 in cash, so the same payment
            // can be tried twice.
            Func<bool> pay = () =>
            {
                using (var container = _servers.Request())
                {
                    return container.Resolve<IPayableDocumentService<ExpenseList>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day, AmountCollected = 1070 }, expense.Current.Id);
                }
            };
            Assert.True(pay());
            using (var container = _servers.Request())
            {
                // Setting the expense to PendingWithHeld voids its payment entries and lets it
                // take a payment again.
                Assert.True(((IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>>)container.Resolve<IExpenseLogic>()).ChangeStatus(new Dictionary<long, Enum> { { expense.Current.Id, ExpenseStatus.PendingWithHeld } }));
                // The payment entries are picked out by the ExpensePaymnet document type, spelled
                // as the enum defines it.
                var payments = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == expense.Current.Id && j.ReferenceDocumentType == DocumentTypes.Expense && j.DocumentType == DocumentTypes.ExpensePaymnet);
                Assert.NotEmpty(payments);
                Assert.All(payments, j => Assert.Equal(JournalEntryStatus.Void, j.Status));
            }
            Assert.True(pay());
        }

        [Fact]
        public void AnExpenseVoidedWithNoSupplierInvoiceIsVoidedAndItsPostingReversed()
        {
            var expense = CreatedExpense("Voided Expense Supplier", "Window repair");
            using (var container = _servers.Request())
            {
                // VoidWithHeld is what the test asks for, but the stored status it expects is
                // Void.
                Assert.True(((IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>>)container.Resolve<IExpenseLogic>()).ChangeStatus(new Dictionary<long, Enum> { { expense.Current.Id, ExpenseStatus.VoidWithHeld } }));

                Assert.Equal(ExpenseStatus.Void, container.Resolve<IDataHandler<ExpenseList>>().Find(e => e.Id == expense.Current.Id).Status);
                // After voiding, no entry for the expense is left in the Approved state.
                Assert.DoesNotContain(container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == expense.Current.Id && j.ReferenceDocumentType == DocumentTypes.Expense), j => j.Status == JournalEntryStatus.Approved);
            }
        }

        [Fact]
        public void AnExpenseListTotalLeavesOutAVoidedExpense()
        {
            var kept = CreatedExpense("Totalled Expense Supplier", "Lawn mowing");
            var voided = CreatedExpense("Voided Total Supplier", "Hedge trimming");
            using (var container = _servers.Request())
            {
                var logic = (IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>>)container.Resolve<IExpenseLogic>();
                Assert.True(logic.ChangeStatus(new Dictionary<long, Enum> { { voided.Current.Id, ExpenseStatus.VoidWithHeld } }));

                // The two ContactId filters sit between bracket markers. Both expenses are
                // counted, so the bracketed pair matches either contact.
                var listed = logic.FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 10, Filter = new List<FilterOptions>
                {
                    new FilterOptions { ColumnName = "bracketstart" },
                    new FilterOptions { ColumnName = "ContactId", ColumnValue = kept.CurrentJson.ContactId.ToString() },
                    new FilterOptions { ColumnName = "ContactId", ColumnValue = voided.CurrentJson.ContactId.ToString() },
                    new FilterOptions { ColumnName = "bracketend" }
                } });
                // Total counts the voided expense too, but TotalValue adds up only the kept one:
                // 1070 rather than 2140.
                Assert.Equal(2, listed.Total);
                Assert.Equal(1070m, listed.TotalValue);
            }
        }

        [Fact]
        public void AnEditedAndApprovedPurchaseOrderBecomesAPurchase()
        {
            var supplier = Supplier("Ordered Supplier", ContactGroups.Juristic);
            // The line is marked Noninventory and has no booking account; its cost later posts on
            // 1008 rather than 1011.
            var order = new DocumentModel<PurchaseOrder, MongoDocument> { Current = Totals(new PurchaseOrder()), CurrentJson = Body(supplier, "Toner", new ProductItem { Type = ProductTypes.Noninventory }) };
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<IDocumentLogic<IDocumentModel<PurchaseOrder, MongoDocument>>>();
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Create, order));
                // The edit changes only the body's remarks before the order is saved again in
                // Update mode.
                order.CurrentJson.Remarks = "Deliver to the back door";
                Assert.True(logic.CreateUpdate(CreateUpdateMode.Update, order));
                Assert.True(logic.ChangeStatus(new Dictionary<long, Enum> { { order.Current.Id, PurchaseOrderStatus.Approved } }));
            }
            // PurchaseLogic.Upgrade converts when the reference is given as a supplier invoice; the link it
            // makes names the purchase order.
            var purchase = new DocumentModel<Purchase, MongoDocument>
            {
                Current = Totals(new Purchase { DocumentReferences = new List<DocumentReference> { new DocumentReference { ReferenceId = order.Current.Id, ReferenceDocumentType = DocumentTypes.SupplierInvoice } } }),
                CurrentJson = Body(supplier, "Toner", new ProductItem { Type = ProductTypes.Noninventory })
            };
            using (var container = _servers.Request())
            {
                // Upgrade saves the purchase from the referenced order; CreateUpdate is not
                // called.
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().Upgrade(purchase));
            }
            using (var container = _servers.Request())
            {
                var stored = container.Resolve<IDataHandler<Purchase>>().Find(p => p.Id == purchase.Current.Id);
                // The serial is checked only by its prefix, which is built from the purchase type,
                // year and month.
                Assert.StartsWith("PU202611", stored.DocumentSerial);
                // Converting the order marks it Complete.
                Assert.Equal(PurchaseOrderStatus.Complete, container.Resolve<IDataHandler<PurchaseOrder>>().Find(o => o.Id == order.Current.Id).Status);
                Assert.Contains(container.Resolve<IDataHandler<DocumentReference>>().FindList(r => r.DocumentId == stored.Id && r.DocumentType == DocumentTypes.Purchase),
                    r => r.ReferenceId == order.Current.Id && r.ReferenceDocumentType == DocumentTypes.PurchaseOrder);
            }
            // Worked numbers: the Noninventory line debits 1000 on 1008, the VAT debits 70 on 118,
            // and 131 is credited 1070.
            Assert.Equal(new[] { Tuple.Create(118, FinancialTransactionType.Debit, 70m), Tuple.Create(131, FinancialTransactionType.Credit, 1070m), Tuple.Create(1008, FinancialTransactionType.Debit, 1000m) },
                Postings(purchase.Current.Id, DocumentTypes.Purchase).OrderBy(l => l.Item1));
        }

        /// <summary>
        /// Saves a purchase for a new Juristic supplier, with one 1000 line booked on 53100 and the
        /// given status, and returns the model with its id filled in.
        /// </summary>
        private DocumentModel<Purchase, MongoDocument> CreatedPurchase(string supplierName, string item, PurchaseStatus status)
        {
            var purchase = new DocumentModel<Purchase, MongoDocument>
            {
                Current = Totals(new Purchase { Status = status }),
                CurrentJson = Body(Supplier(supplierName, ContactGroups.Juristic), item, new ProductItem { BuyChartOfAccountId = Account("53100") })
            };
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().CreateUpdate(CreateUpdateMode.Create, purchase));
            }
            return purchase;
        }

        [Fact]
        public void TheTrialBalanceDrillDownWithDocumentsListsAPurchasesEntry()
        {
            var purchase = CreatedPurchase("Drill Down Supplier", "Drill bits", PurchaseStatus.WaitingForPayment);
            using (var container = _servers.Request())
            {
                // The system entry of the purchase gives the journal entry id that the book lines
                // are looked up by.
                var entry = container.Resolve<IDataHandler<JournalEntry>>().Find(j => j.ReferenceId == purchase.Current.Id && j.ReferenceDocumentType == DocumentTypes.Purchase && j.IsSystemDocument);
                // The handler is cast to its concrete type to reach FindBookOfAccount. The account
                // of the first book line for company 1 is the one drilled into.
                var account = ((Dallanix.Data.Handlers.BookOfAccountMongoHandler)container.Resolve<Dallanix.Data.Interfaces.IBookOfAccountMongoHandler>()).FindBookOfAccount(1, entry.Id).First().ChartOfAccountId;

                // The month string is Day's month. showDoc asks for document details on each row.
                var rows = container.Resolve<Dallanix.Logic.GeneralLedger.TrialBalanceLogic>().GetJournalEntry(Dallanix.Logic.GeneralLedger.Models.FilterBy.Month, "2026-11", (int)account, showDoc: true);

                // The row must carry the document id, the type and the serial that CreateUpdate
                // wrote into the model.
                Assert.Contains(rows, r => r.DocumentId == purchase.Current.Id && r.DocumentType == DocumentTypes.Purchase && r.DocumentSerial == purchase.Current.DocumentSerial);
            }
        }

        [Fact]
        public void APurchaseInvoicedOnTheLastDayOfAMonthIsInThatMonthsTaxList()
        {
            var lastDay = new DateTime(2026, 11, 30);
            var purchase = new DocumentModel<Purchase, MongoDocument>
            {
                Current = Totals(new Purchase { Status = PurchaseStatus.WaitingForPayment }),
                CurrentJson = Body(Supplier("Month End Supplier", ContactGroups.Juristic), "Folders", new ProductItem { BuyChartOfAccountId = Account("53100") })
            };
            // The date is set after Body, because Body always uses Day.
            purchase.CurrentJson.PublishedOn = lastDay;
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().CreateUpdate(CreateUpdateMode.Create, purchase));
                container.Resolve<ISupplierInvoiceLogic>().CreateUpdateAsync(CreateUpdateMode.Create, new SupplierInvoice { ReferenceDocumentType = DocumentTypes.Purchase, ReferenceDocumentId = purchase.Current.Id, DocumentSerial = "IV-30", DocumentDate = lastDay, Status = SupplierInvoiceStatus.Open }).Wait();

                // The list filed in December covers November, up to and including its last day.
                Assert.Contains(container.Resolve<BatchTaxFilingLogic>().GetSupplierInvoiceListPurchase(new DateTime(2026, 12, 1)).List, d => d.RecordId == purchase.Current.Id && d.VatValue == 70);
            }
        }

        private bool ChangePurchaseStatus(long purchase, PurchaseStatus status)
        {
            using (var container = _servers.Request())
            {
                // Each call opens its own scope and sends a single id-to-status pair, returning
                // the logic's result.
                return container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().ChangeStatus(new Dictionary<long, Enum> { { purchase, status } });
            }
        }

        [Fact]
        public void AVoidedPurchaseHasItsEntryReversedIsLeftOutOfTheTotalAndIsPostedAgainWhenSetBack()
        {
            var purchase = CreatedPurchase("Voided Purchase Supplier", "Drum unit", PurchaseStatus.WaitingForPayment);
            // Voiding a purchase that is waiting for payment should reverse its posting.
            Assert.True(ChangePurchaseStatus(purchase.Current.Id, PurchaseStatus.Void));
            using (var container = _servers.Request())
            {
                var entries = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == purchase.Current.Id && j.ReferenceDocumentType == DocumentTypes.Purchase && j.IsSystemDocument);
                // Exactly two system entries are expected after the void, and both must be Void.
                Assert.Equal(new[] { JournalEntryStatus.Void, JournalEntryStatus.Void }, entries.Select(j => j.Status));
                var listed = container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().FindResultBy(new DocumentQuery { CurrentPage = 1, PageSize = 10, Filter = new List<FilterOptions>
                {
                    new FilterOptions { ColumnName = "ContactId", ColumnValue = purchase.CurrentJson.ContactId.ToString() }
                } });
                // The voided purchase is still counted in the list for its contact, but its value
                // is left out of TotalValue.
                Assert.Equal(1, listed.Total);
                Assert.Equal(0m, listed.TotalValue);
            }

            // Setting a voided purchase to Completed posts it again.
            Assert.True(ChangePurchaseStatus(purchase.Current.Id, PurchaseStatus.Completed));
            using (var container = _servers.Request())
            {
                // Only one entry, the new posting, is Approved afterwards.
                Assert.Single(container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == purchase.Current.Id && j.ReferenceDocumentType == DocumentTypes.Purchase && j.Status == JournalEntryStatus.Approved));
            }
            // Postings does not filter on status, so it returns both the voided original and the
            // new posting, each with a credit of 1070 on 131.
            Assert.Equal(2, Postings(purchase.Current.Id, DocumentTypes.Purchase).Count(l => l.Equals(Tuple.Create(131, FinancialTransactionType.Credit, 1070m))));
        }

        [Fact]
        public void APaidPurchaseWithItsSupplierInvoiceSetBackHasItsPaymentVoidedOnceAndIsPaidAgain()
        {
            var purchase = CreatedPurchase("Invoiced Reset Supplier", "Fuser", PurchaseStatus.Approved);
            using (var container = _servers.Request())
            {
                container.Resolve<ISupplierInvoiceLogic>().CreateUpdateAsync(CreateUpdateMode.Create, new SupplierInvoice { ReferenceDocumentType = DocumentTypes.Purchase, ReferenceDocumentId = purchase.Current.Id, DocumentSerial = "IV-27", DocumentDate = Day }).Wait();
            }
            // The approved purchase, whose invoice is attached, is paid in full before its status
            // is changed.
            Assert.True(PayInCash(purchase.Current.Id, 1070, 0));
            Assert.True(ChangePurchaseStatus(purchase.Current.Id, PurchaseStatus.Completed));
            using (var container = _servers.Request())
            {
                // Asking for Completed on a paid purchase leaves it stored as PartiallyPaid, not
                // Completed.
                Assert.Equal(PurchaseStatus.PartiallyPaid, container.Resolve<IDataHandler<Purchase>>().Find(p => p.Id == purchase.Current.Id).Status);
                var payments = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == purchase.Current.Id && j.ReferenceDocumentType == DocumentTypes.Purchase && j.DocumentType == DocumentTypes.PurchasesPayment);
                // Exactly two payment entries are expected, and both are Void.
                Assert.Equal(new[] { JournalEntryStatus.Void, JournalEntryStatus.Void }, payments.Select(j => j.Status));
            }
            // With the payment voided, the same full payment is accepted again.
            Assert.True(PayInCash(purchase.Current.Id, 1070, 0));
        }

        [Fact]
        public void ADraftPurchaseOrExpensePostsNothingAndPostsItsPayableOnceApproved()
        {
            var purchase = CreatedPurchase("Draft Purchase Supplier", "Staple cartridge", PurchaseStatus.Draft);
            var expense = CreatedExpense("Draft Expense Supplier", "Carpet cleaning", ExpenseStatus.Draft);
            // A draft posts no entries, so Postings finds no ids and returns an empty list.
            Assert.Empty(Postings(purchase.Current.Id, DocumentTypes.Purchase));
            Assert.Empty(Postings(expense.Current.Id, DocumentTypes.Expense));

            Assert.True(ChangePurchaseStatus(purchase.Current.Id, PurchaseStatus.Approved));
            using (var container = _servers.Request())
            {
                Assert.True(((IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>>)container.Resolve<IExpenseLogic>()).ChangeStatus(new Dictionary<long, Enum> { { expense.Current.Id, ExpenseStatus.Approved } }));
            }
            // Worked numbers: a debit of 1000 on 1011 and a debit of 70 on 118 balance the credit
            // of 1070 on 131, the same for the purchase and the expense.
            var payable = new[] { Tuple.Create(118, FinancialTransactionType.Debit, 70m), Tuple.Create(131, FinancialTransactionType.Credit, 1070m), Tuple.Create(1011, FinancialTransactionType.Debit, 1000m) };
            Assert.Equal(payable, Postings(purchase.Current.Id, DocumentTypes.Purchase).OrderBy(l => l.Item1));
            Assert.Equal(payable, Postings(expense.Current.Id, DocumentTypes.Expense).OrderBy(l => l.Item1));
        }

        [Fact]
        public void ADraftPurchaseOrExpensePaidStraightAwayPostsItsPayableAndItsPayment()
        {
            var purchase = CreatedPurchase("Paid Draft Supplier", "Toner bottle", PurchaseStatus.Draft);
            var expense = CreatedExpense("Paid Draft Expense Supplier", "Lift service", ExpenseStatus.Draft);
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<IPayableDocumentService<ExpenseList>>().UpdateReceivePayment(new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = Day, AmountCollected = 1070 }, expense.Current.Id));
            }
            Assert.True(PayInCash(purchase.Current.Id, 1070, 0));
            // Paying a draft posts both the payable (131 credited 1070) and its payment (131
            // debited 1070, 100 credited 1070). ThenBy on the side is needed because two lines
            // share code 131; the expected array puts the credit before the debit.
            var paid = new[] { Tuple.Create(100, FinancialTransactionType.Credit, 1070m), Tuple.Create(118, FinancialTransactionType.Debit, 70m), Tuple.Create(131, FinancialTransactionType.Credit, 1070m), Tuple.Create(131, FinancialTransactionType.Debit, 1070m), Tuple.Create(1011, FinancialTransactionType.Debit, 1000m) };
            Assert.Equal(paid, Postings(purchase.Current.Id, DocumentTypes.Purchase).OrderBy(l => l.Item1).ThenBy(l => l.Item2));
            Assert.Equal(paid, Postings(expense.Current.Id, DocumentTypes.Expense).OrderBy(l => l.Item1).ThenBy(l => l.Item2));

            // Setting the paid purchase to Completed lets it be paid again, as the next line
            // shows.
            Assert.True(ChangePurchaseStatus(purchase.Current.Id, PurchaseStatus.Completed));
            Assert.True(PayInCash(purchase.Current.Id, 1070, 0));
            using (var container = _servers.Request())
            {
                var live = container.Resolve<IDataHandler<JournalEntry>>().FindList(j => j.ReferenceId == purchase.Current.Id && j.ReferenceDocumentType == DocumentTypes.Purchase && j.Status == JournalEntryStatus.Approved);
                // After the second payment, only one PurchaseAwait entry and one PurchasesPayment
                // entry are still Approved; both lists are sorted so that their order does not
                // matter.
                Assert.Equal(new[] { DocumentTypes.PurchaseAwait, DocumentTypes.PurchasesPayment }.OrderBy(t => t), live.Select(j => j.DocumentType).OrderBy(t => t));
            }
        }

        [Fact]
        public void AVoidedExpenseSetBackToPendingIsPostedAgain()
        {
            var expense = CreatedExpense("Voided Expense Supplier", "Window cleaning");
            // Each call opens its own scope and moves the expense to the given status.
            Func<ExpenseStatus, bool> change = status =>
            {
                using (var container = _servers.Request())
                {
                    return ((IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>>)container.Resolve<IExpenseLogic>()).ChangeStatus(new Dictionary<long, Enum> { { expense.Current.Id, status } });
                }
            };
            Assert.True(change(ExpenseStatus.VoidWithHeld));
            Assert.True(change(ExpenseStatus.PendingWithHeld));
            // The credit of 1070 on 131 appears twice because Postings keeps lines from the voided
            // entry as well as from the new posting.
            Assert.Equal(2, Postings(expense.Current.Id, DocumentTypes.Expense).Count(l => l.Equals(Tuple.Create(131, FinancialTransactionType.Credit, 1070m))));
        }

        [Fact]
        public void ACertificateMadeFromAnExpenseIsLinkedToItAndPostsNothing()
        {
            // A Personal supplier is used here, as in the first certificate test, but this time no
            // withholding lines are expected.
            var supplier = Supplier("Certified Expense Supplier", ContactGroups.Personal);
            var expense = new DocumentModel<ExpenseList, MongoDocument>
            {
                Current = Totals(new ExpenseList { Status = ExpenseStatus.WaitingForPayment }),
                CurrentJson = Body(supplier, "Translation", new ProductItem { ExpenseDebitId = Account("53100") })
            };
            // Worked numbers: 1000 at 3% withholds 30 and leaves 970, the same figures as the
            // certificate created directly above.
            var certificate = new DocumentModel<WithholdingTax, TaxDocument>
            {
                Current = new WithholdingTax(),
                CurrentJson = new TaxDocument
                {
                    ContactId = supplier,
                    PublishedOn = Day,
                    Total = 1000,
                    TotalTaxWithheld = 30,
                    WithholdingTaxItems = new List<WithholdingTaxItem> { new WithholdingTaxItem { TaxAmount = 1000, TaxRate = 3, Withheld = 30, Total = 970 } }
                }
            };
            using (var container = _servers.Request())
            {
                Assert.True(container.Resolve<IExpenseLogic>().CreateUpdate(CreateUpdateMode.Create, expense));
                // The reference to the expense is set only after the expense is saved, because it
                // needs the expense's new id.
                certificate.Current.DocumentReferences = new List<DocumentReference> { new DocumentReference { ReferenceId = expense.Current.Id, ReferenceDocumentType = DocumentTypes.Expense } };
                // Upgrade saves the certificate from the referenced expense, giving it a serial
                // and a link back to the expense.
                Assert.True(container.Resolve<IDocumentLogic<IDocumentModel<WithholdingTax, TaxDocument>>>().Upgrade(certificate));
            }
            using (var container = _servers.Request())
            {
                var stored = container.Resolve<IDataHandler<WithholdingTax>>().Find(w => w.Id == certificate.Current.Id);
                // The stored certificate must have been given a serial of some kind; its form is
                // not checked.
                Assert.False(string.IsNullOrEmpty(stored.DocumentSerial));
                Assert.Contains(container.Resolve<IDataHandler<DocumentReference>>().FindList(r => r.DocumentId == stored.Id && r.DocumentType == DocumentTypes.WithholdingTax),
                    r => r.ReferenceId == expense.Current.Id && r.ReferenceDocumentType == DocumentTypes.Expense);
            }
            // The expense's payment carries the tax: the certificate posts nothing.
            Assert.Empty(Postings(certificate.Current.Id, DocumentTypes.WithholdingTax));
        }
    }
}
