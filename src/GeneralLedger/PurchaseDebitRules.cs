/*
 * Posts the debit side of a submitted, undeleted purchase whose previouseStatus equals its current
 * status. Line items are grouped by their buy account, and each group's total is debited. For a
 * VAT-registered company the net totals are used and the VAT goes to input tax or input tax await.
 * Otherwise the VAT-inclusive totals are debited with no separate tax line.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class PurchaseDebitRules : IRuleEngine<Purchase, MongoDocument>
    {
        IBookOfAccountService<Purchase, MongoDocument> _bookService;
        /// <summary>
        /// Read on every Compile, so the company's current IsVat setting picks the branch each
        /// time.
        /// </summary>
        ICurrentProfile _currentProfile;

        List<Rule> rules;

        public PurchaseDebitRules(IBookOfAccountService<Purchase, MongoDocument> bookService,ICurrentProfile currentProfile)
        {
            _currentProfile = currentProfile;
            _bookService = bookService;

            rules = new List<Rule>
            {
                new Rule("Current.Status", ExpressionType.Equal, ((int)PurchaseStatus.Submit).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
        }

        public void Compile(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            // Adds a rule to a per-call copy of the shared list. The added condition requires the
            // current status to equal the previous status passed in.
            var compileRules = new List<Rule>(rules) { new Rule("Current.Status", ExpressionType.Equal, previouseStatus.ToString()) };

            if (RuleEngine.CompileRule<IDocumentModel<Purchase, MongoDocument>>(compileRules).All((rule) =>
                    rule(document)))
            {
                // Overwrites the buy account of every inventory item in the caller's summary with
                // the system inventory stock account before grouping. All such items are then
                // debited to one account, and the change stays on the summary objects after the
                // call.
                documentSummary.DocumentProducItemSummary.ForEach(p => {
                    if (p.ProductItem.Type == ProductTypes.InventoryItem)
                        p.ProductItem.BuyChartOfAccountId = _systemChartOfAccounts[MasterChartOfAccountIds.InventoryStock];
                });

                if (_currentProfile.Company.IsVat)
                {
                   
                    // Rounding is applied to each group's sum, not to each item. Example: two
                    // items on one account at 100.10 and 50.25 net give one debit of 150.35.
                    foreach (var item in documentSummary.DocumentProducItemSummary.GroupBy(a => a.ProductItem.BuyChartOfAccountId).Select(b => new { id = b.Key, total = b.Sum(c => c.TotalWithOutVat).ToRounding(2) }))
                        _bookService.AddDebit(document, item.id,item.total);


                    // A missing invoice status or PendingToReceive sends the VAT to InputTax; any
                    // other value sends it to InputTaxAwait.
                    if (!document.Current.SupplierInvoiceStatus.HasValue || document.Current.SupplierInvoiceStatus.Value == SupplierInvoiceStatus.PendingToReceive)
                        _bookService.AddDebit(document, _systemChartOfAccounts[MasterChartOfAccountIds.InputTax], documentSummary.VatRateValue.ToRounding(2));
                    else
                        _bookService.AddDebit(document, _systemChartOfAccounts[MasterChartOfAccountIds.InputTaxAwait], documentSummary.VatRateValue.ToRounding(2));

                }
                else
                {
                    foreach (var item in documentSummary.DocumentProducItemSummary.GroupBy(a => a.ProductItem.BuyChartOfAccountId).Select(b => new { id = b.Key, total = b.Sum(c => c.TotalWithVat).ToRounding(2) }))
                         _bookService.AddDebit(document, item.id,item.total);
                }
            }
        }
    }
}
