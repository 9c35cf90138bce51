/*
 * Posts one credit for each group of depreciation lines that carry an expense system code, but
 * only once the document passes its not-deleted rule. Lines are grouped by expense category, debit
 * id and system code, and each group's totals are summed. The system code is then mapped through
 * GetDepreciationSystemCode to get the dictionary key. DepreciationMonthRule passes its
 * credit-account dictionary here, so the account comes from each system chart's credit account.
 */
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using MoreLinq;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class DepreciationCreditRules : IRuleEngine<Depreciation,MongoDocument>
    {
        private IBookOfAccountService<Depreciation, MongoDocument> _bookService;
        private List<Rule> rules;
        public DepreciationCreditRules(IBookOfAccountService<Depreciation, MongoDocument> bookService)
        {
            this._bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<Depreciation, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The rule list is compiled on every call and every rule must pass. The single rule
            // requires Current.IsDelete to equal false, so a deleted document posts nothing.
            if (RuleEngine.CompileRule<IDocumentModel<Depreciation, MongoDocument>>(rules).All(rule => rule(document)))
            {
                documentSummary.DocumentProducItemSummary.Where(c => c.ProductItem.ExpenseSystemCode.HasValue)
                    .GroupBy(c => new { c.ProductItem.ExpenseCategoryId, c.ProductItem.ExpenseDebitId, ExpenseSystemCode = (int)c.ProductItem.ExpenseSystemCode.Value })
                    .Select(group => new
                    {
                        group.Key.ExpenseCategoryId,
                        ExpenseSystemCode = (ChartOfAccountId)group.Key.ExpenseSystemCode,
                        group.Key.ExpenseDebitId,
                        Total = group.Sum(c => c.ProductItem.Total)
                    }).ToList().ForEach(group =>
                    {

                        int depreciationSystemCode = (int)group.ExpenseSystemCode.GetDepreciationSystemCode();
                        // Example: two lines in the same group with totals 100 and 50 give one
                        // credit of 150. A group summing to zero or less is skipped, and so is one
                        // whose mapped code has no account in the dictionary.
                        if (group.Total > 0 && _systemChartOfAccounts.ContainsKey(depreciationSystemCode))
                            _bookService.AddCredit(document, _systemChartOfAccounts[depreciationSystemCode], (decimal)group.Total,"");
                    });
            }


        }
    }
}
