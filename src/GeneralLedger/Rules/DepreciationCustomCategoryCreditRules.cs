/*
 * Credits the expense accounts for the depreciated items of an undeleted depreciation document. It
 * takes the product item summaries that have no system expense code but do have an expense debit
 * id. These are grouped by expense category and debit id, and each positive group total is
 * credited to the system account mapped from its category id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger.Interfaces;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class DepreciationCustomCategoryCreditRules : IRuleEngine<Depreciation, MongoDocument>
    {
        private IBookOfAccountService<Depreciation, MongoDocument> _bookService;
        private List<Rule> rules;

        public DepreciationCustomCategoryCreditRules(IBookOfAccountService<Depreciation, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.IsDelete", ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<Depreciation, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<Depreciation, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // Because the grouping key is the pair, not the category alone, one category can
                // yield several credit lines. Take items in category 7 with debit 3 and totals 100
                // and 50, plus one item in category 7 with debit 4 and total 20. This gives two
                // groups, 150 and 20, and both are credited to the account for key 7.
                var groups = documentSummary.DocumentProducItemSummary
                    .Where(c => c.ProductItem.ExpenseSystemCode == null && c.ProductItem.ExpenseDebitId != null)
                    .GroupBy(c => new { c.ProductItem.ExpenseCategoryId, c.ProductItem.ExpenseDebitId })
                    .Select(group => new { group.Key.ExpenseCategoryId, group.Key.ExpenseDebitId, Total = group.Sum(c => c.ProductItem.Total) })
                    .ToList();
                groups.ForEach(group =>
                {
                    // Groups that sum to zero or less are skipped, so no negative credit is ever
                    // posted.
                    if (group.Total > 0)
                    {
                        // The category id is cast to int and looked up as a key in the system
                        // chart map. Unlike the indexer lookups in the tax filing rules, a missing
                        // key here is skipped rather than throwing.
                        if (_systemChartOfAccounts.ContainsKey((int)group.ExpenseCategoryId.Value))
                        {
                            _bookService.AddCredit(document, _systemChartOfAccounts[(int)group.ExpenseCategoryId.Value], group.Total);
                        }
                    }
                });
            }
        }
    }
}
