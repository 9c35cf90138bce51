/*
 * Resets the expense journal when a voided expense is brought back to draft.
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
    public class ExpenseResetRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        private List<Rule> rules;
        public ExpenseResetRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>{
                new Rule("Current.Status", ExpressionType.Equal, ((int)ExpenseStatus.DRAFT).ToString() ),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
        }

        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(rules);
            // Only a move from VOID to DRAFT on a document that is not deleted qualifies.
            // GLdocumentType is set to ExpenseJournal before Reset is called. Draft transitions
            // from PAID or APPROVE_PAYMENT go to ExpenseResetPaymentRules.
            if (previouseStatus == ((int)ExpenseStatus.VOID) && compiledRules.All(rule => rule.Invoke(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.ExpenseJournal;
                _bookService.Reset(document);
            }
        }
    }
}
