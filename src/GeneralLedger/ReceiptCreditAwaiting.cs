/*
 * Posts one credit for a receipt that is in the Awaiting status and not flagged deleted, provided
 * the caller's previous status is Awaiting as well. Compile adds a per-call status rule to the
 * fixed rules and tests every compiled predicate against the document. It then picks the credit
 * account by whether the receipt references a down payment, and credits the summary's GrandTotal
 * in both branches.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class ReceiptCreditAwaiting : IRuleEngine<Receipt, MongoDocument>
    {
        private int rowAffected;
        private IBookOfAccountService<Receipt, MongoDocument> _bookService;
        /// <summary>
        /// Fixed conditions built once per instance; Compile copies them into a new list, so the
        /// per-call rule never piles up in this field across calls.
        /// </summary>
        private List<Rule> rules;

        public ReceiptCreditAwaiting(IBookOfAccountService<Receipt, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)Status.Awaiting).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
            } ;
        }

        public void Compile(IDocumentModel<Receipt, MongoDocument> document,
            IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {

            // The extra rule tests Current.Status again, this time against previouseStatus, so
            // both Equal tests on the same member pass only when previouseStatus is the Awaiting
            // value; with any other previous status nothing is posted.
            var compileRules = new List<Rule>(rules) { new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, previouseStatus.ToString()) };

            if (RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(compileRules).All(rule => rule.Invoke(document)))
            {
                // A DownPayment reference anywhere in the list sends the credit to the
                // AccountReceivable entry of the chart map; otherwise key 116 is used. A key
                // missing from the map makes the indexer throw.
                if (document.Current.DocumentReferences.Where(r => r.ReferenceDocumentType == DocumentTypes.DownPayment).FirstOrDefault() != null)
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[MasterChartOfAccountIds.AccountReceivable], documentSummary.GrandTotal);
                }
                else
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[116], documentSummary.GrandTotal);
                }
            }


        }
    }
}
