/*
 * Undoes the payment journal when an expense goes back to draft from a paid or payment-approved
 * state.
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
    public class ExpenseResetPaymentRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        private List<Rule> rules;
        public ExpenseResetPaymentRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService)
        {
            rules = new List<Rule>{
                new Rule("Current.Status", ExpressionType.Equal, ((int)ExpenseStatus.DRAFT).ToString() ),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
            _bookService = bookService;
        }

        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The rules are compiled on every call, even when the previous-status check below
            // rejects the document.
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(rules);
            // Both conditions must hold: the previous status was PAID or APPROVE_PAYMENT, and the
            // document is now DRAFT and not deleted. Only then are the ExpensePaymnet entries
            // linked to this Expense id voided. A move from VOID to DRAFT is handled by
            // ExpenseResetRules instead.
            if (previouseStatus == ((int)ExpenseStatus.PAID) || previouseStatus == ((int)ExpenseStatus.APPROVE_PAYMENT))
            {
                //Rule ยกเลิกเอกสาร จ่ายเงิน
                if (compiledRules.All(rule => rule.Invoke(document)))
                {
                    _bookService.VoidPayment(DocumentTypes.ExpensePaymnet,DocumentTypes.Expense,document.Current.Id);
                }
            }
        }
    }
}
