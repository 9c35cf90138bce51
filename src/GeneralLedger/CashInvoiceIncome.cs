/*
 * Credits sales income for a non-deposit cash invoice, with one credit per sell chart-of-account.
 * After a null DepositDocumentType is set to NONE, the rules require a document that is not
 * deleted, a deposit type other than DEPOSIT, and Status equal to the previous status. Product
 * item summaries are grouped by their product's SellChartOfAccountId. Each group's summed
 * TotalWithOutVat is credited in full, or in part when a partial payment method is set.
 */
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using static Dallanix.Logic.Extensions.GeneralLedgerExtensions;

namespace Dallanix.Logic.GeneralLedger
{
    public class CashInvoiceIncome : IRuleEngine<CashInvoice, MongoDocument>
    {
        IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        List<Rule> _rules;
        public CashInvoiceIncome(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule> {
                    new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
                    new Rule("CurrentJson.DepositDocumentType.Value", System.Linq.Expressions.ExpressionType.NotEqual, ((int) DepositDocumentType.DEPOSIT).ToString())
                };
        }
        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (document.CurrentJson != null)
            {
                // NONE gives the NotEqual DEPOSIT rule a value to compare, so a document with no
                // deposit type passes it as non-deposit.
                document.CurrentJson.DepositDocumentType = document.CurrentJson.DepositDocumentType == null ? DepositDocumentType.NONE : document.CurrentJson.DepositDocumentType;
            }
            var rules = new List<Rule>(_rules) { new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, previouseStatus.ToString()) };
            if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // Items that share a sell account collapse into one credit. For example, lines of
                // 120.00 and 80.00 on the same account give a single credit of 200.00. Each group
                // total is rounded after summing, not per line.
                var incomeGroup = from c in documentSummary.DocumentProducItemSummary
                                  group c by c.ProductItem.SellChartOfAccountId into g
                                  select new
                                  {
                                      ChartOfAccountId = g.Key,
                                      Total = g.Sum(p => p.TotalWithOutVat).ToRounding(2)
                                  };
                foreach (var income in incomeGroup)
                {
                    // A null PartialPaymentMethod counts as NONE, and any value above NONE takes
                    // the partial branch. The value is read for every group but is the same each
                    // time.
                    var partialPaymentMethod = document.Current.PartialPaymentMethod == null ? PartialPaymentMethod.NONE : document.Current.PartialPaymentMethod.Value;
                    if( partialPaymentMethod > PartialPaymentMethod.NONE)
                        {
                            // For a percentage, each group is credited its share. For example,
                            // 200.00 at 25 percent gives 50.00. PartialPercent must have a value
                            // for a percentage; the AMOUNT method credits the full group total.
                            decimal paymentAmount = partialPaymentMethod == PartialPaymentMethod.AMOUNT ? income.Total : (income.Total * document.CurrentJson.PartialPercent.Value) / 100;
                            _bookService.AddCredit(document, income.ChartOfAccountId, paymentAmount.ToRounding(2));
                        }
                    else
                    {
                        // Full payment credits the group total, which was already rounded in the
                        // grouping query.
                        _bookService.AddCredit(document, income.ChartOfAccountId, income.Total);
                        
                    }
                }
            }
        }
    }
}
