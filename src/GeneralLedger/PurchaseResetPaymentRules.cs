/*
 * Reverses a purchase's payment when it is moved back from Paid to Pending. Compile rebuilds the
 * predicates for Current.Status equal to Pending and Current.IsDelete equal to false. It runs them
 * only after checking that the status before this change was Paid, and the book service then voids
 * the payment postings.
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
    /// Rules for Purchase Reset To Pending 
    /// </summary>
    public class PurchaseResetPaymentRules : IRuleEngine<Purchase, MongoDocument>
    {
        private IBookOfAccountService<Purchase, MongoDocument> _bookService;
        private List<Rule> rules;
        private int rowAffected;

        public PurchaseResetPaymentRules(IBookOfAccountService<Purchase, MongoDocument> bookService)
        {
            rules = new List<Rule>()
            {
                                            new Rule("Current.Status", ExpressionType.Equal, ((int)PaymentStatus.Pending).ToString()), 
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
            
            // The previous-status check is evaluated first, so the predicates run only on a
            // Paid-to-Pending move; Pending-to-Pending or Approved-to-Pending posts nothing.
            if (previouseStatus == (int)PaymentStatus.Paid && compiledRules.All(rule => rule(document)))
            {

                // VoidPayment receives both the payment and the payment-history document types
                // along with the purchase id; its returned count is summed into rowAffected.
                rowAffected += _bookService.VoidPayment(DocumentTypes.PurchasesPayment, 
                                                        DocumentTypes.PurchasesHistoryPayment, 
                                                        document.Current.Id);

            }
        }
    }
}
