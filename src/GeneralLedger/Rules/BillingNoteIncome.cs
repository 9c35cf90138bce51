/*
 * Credits income accounts for a billing note that is not void, deleted, batched or an increasing
 * deposit, and whose status equals the caller's previous status. Compile fills a missing deposit
 * type and checks the fixed rules plus a per-call status rule. It then groups the summary's
 * product lines by each product's sell chart-of-account id and credits each account with the
 * VAT-exclusive total of its group. When the note's partial payment method is beyond WithAllData,
 * the credited amount depends on that method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BillingNoteIncome : IRuleEngine<BillingNote, MongoDocument>
    {
        private IBookOfAccountService<BillingNote, MongoDocument> _bookService;
        private List<Rule> _rules;
        public BillingNoteIncome(IBookOfAccountService<BillingNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule>
            {
               new Rule($"{RuleParam.Current}.{RuleParam.Status}",ExpressionType.NotEqual,((int)BillingNoteStatus.Void).ToString()),
               new Rule($"{RuleParam.Current}.{RuleParam.IsDelete}",ExpressionType.Equal,"false"),
               new Rule($"{RuleParam.Current}.{RuleParam.IsBatchDocument}",ExpressionType.Equal,"false"),
               new Rule($"{RuleParam.CurrentJson}.{RuleParam.DepositDocumentType}.{RuleParam.Value}",ExpressionType.NotEqual,((int)DepositDocumentType.IncreasingDeposit).ToString()),
            };

        }
        public void Compile(IDocumentModel<BillingNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary = null, int previouseStatus = 0)
        {
            // Setting a null deposit type to Nothing lets the not-increasing-deposit rule compare
            // an actual value. This changes the caller's document.
            if (document.CurrentJson != null)
            {
                if (document.CurrentJson.DepositDocumentType == null)
                {
                    document.CurrentJson.DepositDocumentType = DepositDocumentType.Nothing;
                }
            }
            var rules = new List<Rule>(_rules) { new Rule($"{RuleParam.Current}.{RuleParam.Status}",ExpressionType.Equal,previouseStatus.ToString()) };
            if (RuleEngine.CompileRule<IDocumentModel<BillingNote, MongoDocument>>(rules).All(rule => rule(document)))
            {   
                // Lines that share a sell account collapse into one credit. For example, lines of
                // 100 and 50 on the same account credit 150 once, and the group sum is rounded to
                // two places before any partial split.
                foreach (var p in documentSummary.DocumentProducItemSummary.GroupBy(a => a.ProductItem.SellChartOfAccountId)
                                .Select(b => new {
                                        id =  b.Key,
                                        total =  b.Sum(c => c.TotalWithOutVat).ToRounding(2)
                                    }
                            )
                        )
                {
                    // A null partial payment method is treated as WithAllData, which books the
                    // full group total.
                    var i = document.Current.PartialPaymentMethod ?? PartialPaymentMethod.WithAllData;
                    // The test uses the enum's numeric order, so any method with a larger value
                    // than WithAllData takes the partial branch.
                    if (i > PartialPaymentMethod.WithAllData)
                    {
                        // For partial payment the credit is the paid percentage, e.g. a 1000 total
                        // at 30 percent credits 300; PartialPercent must be set for a percentage.
                        // WithAllLines books the full total even though the payment is partial.
                        var value = i == PartialPaymentMethod.WithAllLines ? p.total : (p.total * document.CurrentJson.PartialPercent.Value) / 100;
                        this._bookService.AddCredit(document, p.id, value.ToRounding(2));
                    }
                    else
                        _bookService.AddCredit(document, p.id, p.total);
                }
            }
        }

    }
}
