/*
 * Records the payment journal for an expense that is paid and not deleted. Compile sets the
 * journal type to the expense payment type and the date to the payment date on the book service.
 * It then hands the expense, the system chart map and the summary's grand total to
 * AddRemainingCollection, which does the posting.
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
    public class ExpenseRemaingCollectRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        private List<Rule> rules;
        public ExpenseRemaingCollectRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>{
                new Rule("Current.Status", ExpressionType.Equal, ((int)ExpenseStatus.PAID).ToString() ),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            //check rule
            if (RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.ExpensePaymnet;
                // DatePayment must carry a value here, since a paid expense without a payment date
                // fails at .Value instead of posting.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.AddRemainingCollection(document.Current, _systemChartOfAccounts, documentSummary.GrandTotal);
            }
        }
    }
}
