/*
 * Voids the no-refund VAT journal when an expense's supplier invoice returns to raw status.
 * Compile needs three conditions: a supplier-invoice status on the document, a previous status
 * equal to NOREFUND, and a current invoice status of RAW.
 */
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Models;
using Dallanix.Data;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class ExpenseResetNoRefundRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        private List<Rule> rules;
        private int rowAffected;
        public ExpenseResetNoRefundRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService)
        {
            rules = new List<Rule>{
                new Rule("Current.SupplierInvoiceStatus.Value", ExpressionType.Equal, ((int)SupplierInvoiceStatus.RAW).ToString() ),
            };
            _bookService = bookService;
        }

        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(rules);
            // Here previouseStatus is compared against the supplier-invoice enum, so the caller
            // must pass the earlier invoice status. For example, NOREFUND before and RAW now voids
            // the ExpenseJournal entries of this Expense.
            if (document.Current.SupplierInvoiceStatus != null && previouseStatus == ((int)SupplierInvoiceStatus.NOREFUND) && compiledRules.All(rule => rule.Invoke(document)))
            {
                rowAffected += _bookService.VoidPayment(DocumentTypes.ExpenseJournal, DocumentTypes.Expense, document.Current.Id);
            }
        }
    }
}
