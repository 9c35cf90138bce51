/*
 * Voids the ledger entries of an expense once its status is VOID and it is not deleted.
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
    public class ExpenseVoidRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        private List<Rule> rules;
        public ExpenseVoidRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService)
        {
            rules = new List<Rule>{
                new Rule("Current.Status", ExpressionType.Equal, ((int)ExpenseStatus.VOID).ToString() ),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
            _bookService = bookService;
        }

        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            //check rule
            if (RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                // Void receives the Expense document type and the current id. A deleted expense
                // fails the IsDelete rule here and is handled by ExpenseDeleteRules, which deletes
                // entries rather than voiding them.
                _bookService.Void(DocumentTypes.Expense, document.Current.Id);
            }
        }
    }
}
