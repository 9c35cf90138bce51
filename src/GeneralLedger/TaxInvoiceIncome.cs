/*
 * Credits sales income for invoices that are not deposit additions, split by each product's sell
 * account. Compile defaults DepositDocumentType, appends the previous-status rule and matches
 * outside IsBLAccountingRule mode. It then groups the summary's product lines by
 * SellChartOfAccountId and sums their VAT-exclusive totals. It posts one credit per account,
 * scaled by the partial payment method and percentage held on the document.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class TaxInvoiceIncome : IRuleEngine<Invoice, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<Invoice, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> _rules;

        public TaxInvoiceIncome(IBookOfAccountService<Invoice, Data.Models.Mongo.MongoDocument> bookService)
        {
            this._bookService = bookService;
            this._rules = new List<Rule>
            {
                new Rule("Current.IsDelete",ExpressionType.Equal ,"false"),
                new Rule("CurrentJson.DepositDocumentType.Value",ExpressionType.NotEqual ,((int)DepositDocumentType.Add).ToString()),
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Invoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            if (document.CurrentJson != null)
            {
                document.CurrentJson.DepositDocumentType = document.CurrentJson.DepositDocumentType.HasValue ? document.CurrentJson.DepositDocumentType : DepositDocumentType._0;
            }
            // The status rule applies to this call only.
            var rules = new List<Rule>(this._rules) { new Rule("Current.Status", ExpressionType.Equal, previouseStatus.ToString()) };
            var matched = RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Invoice, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document));
           
            if (matched && !_bookService.IsBLAccountingRule)
            {
                          
                // Each distinct SellChartOfAccountId gets one credit. For example, two lines of
                // 1500.00 and 1000.00 on the same account give one group total of 2500.00. The sum
                // is rounded after adding the lines.
                foreach (var doc in documentSummary.DocumentProducItemSummary.GroupBy(a => a.ProductItem.SellChartOfAccountId).Select(b => new { id = b.Key, total = b.Sum(c => c.TotalWithOutVat).ToRounding(2) }))               
                {
                    // A missing PartialPaymentMethod counts as _1, which credits the full group
                    // total. The value is the same for every group, even though it is read inside
                    // the loop.
                    var MethodPart = document.Current.PartialPaymentMethod.HasValue ? document.Current.PartialPaymentMethod.Value : PartialPaymentMethod._1;
                    if (MethodPart > PartialPaymentMethod._1)
                    {
                        // Partial methods credit a percentage of the group, e.g. 40 percent of
                        // 2500.00 is 1000.00; PartialPercent.Value must be set for a percentage.
                        // Method _3 credits the whole group total.
                        var amount = MethodPart == PartialPaymentMethod._3 ? doc.total : (document.CurrentJson.PartialPercent.Value * doc.total / 100m);
                        // Only the percentage result needs rounding here. A _3 total is already
                        // rounded to two places, so rounding it again leaves it unchanged.
                        _bookService.AddCredit(document, doc.id, amount.ToRounding(2));
                    }else
                    {
                        // Method _1, or any value not above it, credits the already rounded group
                        // total.
                        _bookService.AddCredit(document, doc.id, doc.total);
                    }                   
                }
            }
        }
    }
}
