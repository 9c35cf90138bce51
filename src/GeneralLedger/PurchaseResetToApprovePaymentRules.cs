/*
 * Voids a purchase's payment postings when the purchase moves from Paid back to Approved and is
 * not deleted. It makes the same VoidPayment call, with the same document types, as the rule for a
 * move back to Pending. Only the target status differs, so at most one of the two fires for a
 * given transition.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// Rules for Purchase Reset To Approved 
    /// </summary>
    public class PurchaseResetToApprovePaymentRules : IRuleEngine<Purchase, MongoDocument>
    {
        private IBookOfAccountService<Purchase, MongoDocument> _bookService;
        private List<Rule> rules;
        private int rowAffected;

        public PurchaseResetToApprovePaymentRules(IBookOfAccountService<Purchase, MongoDocument> bookService)
        {
            rules = new List<Rule>()
            {
                new Rule("Current.Status", ExpressionType.Equal, ((int)PaymentStatus.Approved).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
            _bookService = bookService;
        }

        /// <summary>
        /// Compile Rules
        /// </summary>
        /// <param name="document">Document Model</param>
        /// <param name="_systemChartOfAccounts">System Chart Of Account</param>
        /// <param name="mode">Create Update Mode</param>
        public void Compile(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<Purchase, MongoDocument>>(rules);
            // The previous status is supplied by the caller rather than read from the document, so
            // a Paid-to-Approved move is detected only when the caller passes the status held
            // before the update.
            if (previouseStatus == (int)PaymentStatus.Paid && compiledRules.All(rule => rule(document)))
            {

                // The count VoidPayment returns is summed into rowAffected.
                rowAffected += _bookService.VoidPayment(DocumentTypes.PurchasesPayment, DocumentTypes.PurchasesHistoryPayment, document.Current.Id);

            }
        }
    }
}
