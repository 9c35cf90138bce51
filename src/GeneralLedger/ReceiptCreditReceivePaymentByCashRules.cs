/*
 * Debits the cash account for a completed receipt paid by cash. When every compiled rule passes,
 * Collected is debited to chart key 100. If PaymentWithHeld is positive, that amount is debited to
 * key 106 as a second entry. Both amounts go through ToRounding before posting.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;

namespace  Dallanix.Logic.GeneralLedger
{
    public class ReceiptCreditReceivePaymentByCashRules : IRuleEngine<Receipt, MongoDocument>
    {
        IBookOfAccountService<Receipt, MongoDocument> _bookService;
        private List<Rule> rules;

        public ReceiptCreditReceivePaymentByCashRules(IBookOfAccountService<Receipt, MongoDocument> bookService)
        {
            _bookService = bookService;
            // Two conditions: Complete status and the Cash payment method. Neither previouseStatus
            // nor mode is read by Compile.
            rules = new List<Rule>
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)Status.Complete).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)MethodPayment.Cash).ToString()),
            };

        }

        public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {


            if (RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                // A zero or negative PaymentWithHeld skips the second debit. For example,
                // Collected 950 with PaymentWithHeld 50 posts 950 on key 100 and then 50 on key
                // 106.
                if (document.Current.PaymentWithHeld > 0)
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[100], document.Current.Collected.ToRounding());
                    _bookService.AddDebit(document, _systemChartOfAccounts[106], document.Current.PaymentWithHeld.ToRounding());
                }
                else
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[100], document.Current.Collected.ToRounding());
                }
            }

        }
    }
}
