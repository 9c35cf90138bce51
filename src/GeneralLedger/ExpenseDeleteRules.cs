/*
 * Removes an expense's ledger postings once the expense is flagged as deleted. The constructor
 * holds a single rule on Current.IsDelete. Compile compiles that rule on each call and, when it
 * holds, asks the book service to delete entries of the Expense document type for the current
 * expense id.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class ExpenseDeleteRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        private List<Rule> rules;
        private int rowAffected;
        public ExpenseDeleteRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService)
        {
            rules = new List<Rule>{
                new Rule("Current.IsDelete", ExpressionType.Equal, "true" ),
            };
            _bookService = bookService;
        }

        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            //check rule
            if (RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                // The count returned by Delete is added into rowAffected across calls on this
                // instance. When IsDelete is false, nothing is deleted.
                rowAffected += _bookService.Delete(DocumentTypes.Expense, document.Current.Id);
            }
        }
    }
}
