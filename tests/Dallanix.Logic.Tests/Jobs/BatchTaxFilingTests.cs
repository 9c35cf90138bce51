/*
 * Exercises the batch tax filing logic through request containers taken from the shared Servers
 * fixture. Filings are created with CreateUpdateAsync and then checked through listing, sorting,
 * payments and status changes. The first test saves a purchase in one request and creates a filing
 * that names it in the next, so the filing links to a stored purchase. The payment tests share
 * PaidFiling, which creates a filing and pays it in full. Resetting that filing to Unpaid is then
 * expected to void the approved entries its payment posted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Logics;
using Dallanix.Logic.Models;
using Xunit;

namespace Dallanix.Logic.Tests.Jobs
{
    /// <summary>
    /// Joins the xUnit collection named servers, so the injected Servers fixture is shared with the
    /// other classes in that collection and their tests do not run in parallel with these.
    /// </summary>
    [Collection("servers")]
    public class BatchTaxFilingTests
    {
        private readonly Servers _servers;

        public BatchTaxFilingTests(Servers servers)
        {
            _servers = servers;
        }

        [Fact]
        public void AFilingCreatedOverAPurchaseIsListedWithItsVatAndLinksThePurchase()
        {
            // Only the purchase id is carried out of the first request; the filing is created in a
            // second one.
            long purchase;
            using (var container = _servers.Request())
            {
                var supplier = container.Resolve<IContactService>().CreateUpdate(CreateUpdateMode.Create, new Contact
                {
                    ContactType = ContactTypes.Vendor,
                    ContactGroup = ContactGroups.Juristic,
                    NameLocal = "Filing Supplier"
                }).Id;
                // The purchase carries 70 VAT on a vatable 1000, and its document side holds the
                // supplier and a total of 1070, which is 1000 plus 70, with no product lines.
                var document = new DocumentModel<Purchase, MongoDocument>
                {
                    Current = new Purchase { Status = PurchaseStatus.WaitingForPayment, VatableAmount = 1000, VATValue = 70 },
                    CurrentJson = new MongoDocument { ContactId = supplier, PublishedOn = new DateTime(2026, 10, 5), Total = 1070, ProductItems = new List<ProductItem>() }
                };
                container.Resolve<IDocumentLogic<IDocumentModel<Purchase, MongoDocument>>>().CreateUpdate(CreateUpdateMode.Create, document);
                // The id is read after CreateUpdate returns, so the logic is expected to fill it
                // in on the model it was given.
                purchase = document.Current.Id;
            }

            using (var container = _servers.Request())
            {
                var logic = container.Resolve<BatchTaxFilingLogic>();
                // Value is sell VAT less buy VAT, 0 − 70 = −70, because this filing has one buy
                // item and no sell items; Result blocks on the async call.
                var filing = logic.CreateUpdateAsync(CreateUpdateMode.Add, new BatchTaxFilingResult
                {
                    ClaimDate = new DateTime(2026, 10, 31),
                    TotalBuyValue = 1000,
                    TotalBuyVatValue = 70,
                    Value = -70,
                    BuyItems = new List<BatchTaxFilingItem> { new BatchTaxFilingItem { DocumentId = purchase, DocumentType = DocumentTypes.Purchase } },
                    SellItems = new List<BatchTaxFilingItem>()
                }).Result;

                // Filters the Id column by the id as text, so Single demands exactly one match;
                // SortBy is an empty list rather than null.
                var listed = logic.FindResultByAsync(new DocumentQuery
                {
                    Filter = new List<FilterOptions> { new FilterOptions { ColumnName = "Id", ColumnValue = filing.Id.ToString() } },
                    SortBy = new List<SortOptions>()
                }).Result.List.Single();

                Assert.Equal(70, listed.TotalBuyVatValue);
                // The buy item was sent without a VAT value, yet it is listed with the purchase's
                // 70, so listing fills it in from the purchase.
                Assert.Contains(listed.BuyItems, i => i.DocumentId == purchase && i.VatValue == 70);
                // Creating the filing must also write the filing's id onto the purchase's
                // BatchTaxFilingId.
                Assert.Equal(filing.Id, container.Resolve<IDataHandler<Purchase>>().Find(p => p.Id == purchase).BatchTaxFilingId);
            }
        }

        [Fact]
        public void FilingsSortedByClaimDateAscendingListTheEarlierMonthFirst()
        {
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<BatchTaxFilingLogic>();
                // Files one period with sell figures only, 70 VAT on 1000, and returns the new
                // filing's id.
                Func<DateTime, long> filed = claimDate => logic.CreateUpdateAsync(CreateUpdateMode.Add, new BatchTaxFilingResult
                {
                    ClaimDate = claimDate,
                    TotalSellValue = 1000,
                    TotalSellVatValue = 70,
                    Value = 70,
                    BuyItems = new List<BatchTaxFilingItem>(),
                    SellItems = new List<BatchTaxFilingItem>()
                }).Result.Id;
                // June is filed before May, so an ascending sort must reorder them rather than
                // keep the order they were created in.
                var june = filed(new DateTime(2025, 6, 30));
                var may = filed(new DateTime(2025, 5, 31));

                // The filter is empty, so filings from other tests are listed too; only the
                // relative positions of these two ids are compared.
                var listed = logic.FindResultByAsync(new DocumentQuery
                {
                    Filter = new List<FilterOptions>(),
                    SortBy = new List<SortOptions> { new SortOptions { name = "claimDate", sortOrder = OrderBy.ASC } }
                }).Result.List.Select(b => b.Id).ToList();

                Assert.True(listed.IndexOf(may) < listed.IndexOf(june));
            }
        }

        /// <summary>
        /// A filing of 7% output VAT only, paid in full by the given method 15 days after its claim date.
        /// </summary>
        private static BatchTaxFilingResult PaidFiling(BatchTaxFilingLogic logic, DateTime claimDate, decimal vat, PaymentMethod method)
        {
            // The sell value is worked back from the VAT at 7%: a VAT of 700 gives 700 × 100 / 7 =
            // 10000.
            var filing = logic.CreateUpdateAsync(CreateUpdateMode.Add, new BatchTaxFilingResult
            {
                ClaimDate = claimDate,
                TotalSellValue = vat * 100 / 7,
                TotalSellVatValue = vat,
                Value = vat,
                BuyItems = new List<BatchTaxFilingItem>(),
                SellItems = new List<BatchTaxFilingItem>()
            }).Result;
            // The payment collects exactly the VAT, which pays the filing in full, and AddPayment
            // must report success.
            Assert.True(logic.AddPayment(filing.Id, new PaymentModel { PaymentMethod = method, DateNow = claimDate.AddDays(15), AmountCollected = vat }).Result);
            return filing;
        }

        [Fact]
        public void AFilingPaidInCashIsPostedAndItsResetToUnpaidVoidsThePosting()
        {
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<BatchTaxFilingLogic>();
                var filing = PaidFiling(logic, new DateTime(2026, 9, 30), 700, PaymentMethod.Cash);
                // A second payment on a filing already paid in full must fail; reading Result
                // wraps the task's exception in an AggregateException.
                Assert.Throws<AggregateException>(() => logic.AddPayment(filing.Id, new PaymentModel { PaymentMethod = PaymentMethod.Cash, DateNow = new DateTime(2026, 10, 15), AmountCollected = 700 }).Result);

                // The payment's entry, beside the entries the filing itself posts.
                var entries = container.Resolve<IDataHandler<JournalEntry>>();
                // Single also fails if the refused second payment had posted an entry of its own.
                Assert.Single(entries.FindList(j => j.ReferenceId == filing.Id && j.ReferenceDocumentType == DocumentTypes.BatchTaxFiling && j.DocumentType == DocumentTypes.GL && j.Status == JournalEntryStatus.Approved));

                // After the reset, no approved GL entry may remain that references this filing.
                Assert.True(logic.ChangeStatusAsync(filing.Id, BatchTaxFilingStatus.Unpaid).Result);
                Assert.Empty(entries.FindList(j => j.ReferenceId == filing.Id && j.ReferenceDocumentType == DocumentTypes.BatchTaxFiling && j.DocumentType == DocumentTypes.GL && j.Status == JournalEntryStatus.Approved));
            }
        }

        [Fact]
        public void AFilingPaidThroughAnotherChannelHasItsPaymentVoidedWhenResetToUnpaid()
        {
            using (var container = _servers.Request())
            {
                var logic = container.Resolve<BatchTaxFilingLogic>();
                // Same setup paid through OtherChannel, with 1400 VAT, which gives a sell value of
                // 20000.
                var filing = PaidFiling(logic, new DateTime(2026, 8, 31), 1400, PaymentMethod.OtherChannel);
                Assert.True(logic.ChangeStatusAsync(filing.Id, BatchTaxFilingStatus.Unpaid).Result);

                // Only the filing's own entries stay posted; its payment is voided.
                var entries = container.Resolve<IDataHandler<JournalEntry>>();
                // IO and TPA entries are left out of the check, so an approved entry of any other
                // type referencing this filing fails it.
                Assert.Empty(entries.FindList(j => j.ReferenceId == filing.Id && j.ReferenceDocumentType == DocumentTypes.BatchTaxFiling && j.Status == JournalEntryStatus.Approved
                    && j.DocumentType != DocumentTypes.IO && j.DocumentType != DocumentTypes.TPA));
            }
        }
    }
}
