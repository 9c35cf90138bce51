/*
 * Does the same grouping as the credit rule but on the debit side. Lines with an expense system
 * code are grouped by category, debit id and system code, and their totals are summed. Each
 * positive group is debited to the account found by mapping its system code through
 * GetDepreciationSystemCode. DepreciationMonthRule passes the company's main system chart
 * dictionary, so the mapped code must have a chart account there.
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
    public class DepreciationDebitRules : IRuleEngine<Depreciation,MongoDocument>
    {
        private IBookOfAccountService<Depreciation, MongoDocument> _bookService;
        private List<Rule> rules;
        public List<BeginDateEndDateMonth> monthList;
        public DepreciationDebitRules(IBookOfAccountService<Depreciation, MongoDocument> bookService)
        {
            this._bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<Depreciation, MongoDocument> document,IDictionary<int,long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
           
            // The compiled rules run against the whole document model. A deleted document fails
            // the IsDelete check, and nothing is debited.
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
                        // Example: lines totalling 80 and 20 under one category, debit id and
                        // system code become one debit of 100. It goes against the account stored
                        // for the mapped code.
                        int depreciationSystemCode = (int)group.ExpenseSystemCode.GetDepreciationSystemCode();

                        if (group.Total > 0 && _systemChartOfAccounts.ContainsKey(depreciationSystemCode))
                            _bookService.AddDebit(document, _systemChartOfAccounts[depreciationSystemCode], (decimal)group.Total,"");
                    });
             
            }




        }
    }
}
