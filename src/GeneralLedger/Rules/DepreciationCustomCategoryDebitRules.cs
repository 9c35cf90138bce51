/*
 * Posts depreciation debits for lines from custom expense categories, meaning lines with no
 * expense system code but with a debit id. Matching lines are grouped by category and debit id and
 * their totals are summed. Each positive group is debited to the account the passed dictionary
 * maps from the category id. DepreciationMonthRule passes the custom categories' depreciation
 * accounts here.
 */
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using MoreLinq;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class DepreciationCustomCategoryDebitRules : IRuleEngine<Depreciation, MongoDocument>
    {
        private IBookOfAccountService<Depreciation, MongoDocument> _bookService;
        private List<Rule> rules;
        public List<BeginDateEndDateMonth> monthList;
        public DepreciationCustomCategoryDebitRules(IBookOfAccountService<Depreciation, MongoDocument> bookService)
        {
            this._bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<Depreciation, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {

            // Only a document whose Current.IsDelete is false passes the rule check, so nothing is
            // posted for a deleted document.
            if (RuleEngine.CompileRule<IDocumentModel<Depreciation, MongoDocument>>(rules).All(rule => rule(document)))
            {

                documentSummary.DocumentProducItemSummary.Where(c => !c.ProductItem.ExpenseSystemCode.HasValue && c.ProductItem.ExpenseDebitId.HasValue)
                    .GroupBy(c => new { c.ProductItem.ExpenseCategoryId, c.ProductItem.ExpenseDebitId })
                    .Select(group => new
                    {
                        group.Key.ExpenseCategoryId,
                        group.Key.ExpenseDebitId,

                        Total = group.Sum(c => c.ProductItem.Total)
                    }).ToList().ForEach(group =>
                    {
                        // The lookup key is the category id alone. Groups with the same category
                        // but different debit ids therefore post separately to the same account,
                        // and a category missing from the dictionary posts nothing.
                        if (group.Total > 0 && _systemChartOfAccounts.ContainsKey((int)group.ExpenseCategoryId.Value))
                        {
                            _bookService.AddDebit(document, _systemChartOfAccounts[(int)group.ExpenseCategoryId.Value], (decimal)group.Total, "");
                        }
                    });

            }




        }
    }
}
