/*
 * Debits chart key 113 with the rounded Collected amount for a completed receipt paid by credit
 * card. When PaymentWithHeld is positive, it adds a second debit of that rounded amount to key
 * 106. Both conditions, Complete status and the CreditCard method, must pass, and the mode,
 * summary and previous status arguments are not read.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.GeneralLedger
{
    public class ReceiptCreditReceivePaymentByCreditCardRules : IRuleEngine<Receipt, MongoDocument>

    {
        IBookOfAccountService<Receipt, MongoDocument> _bookService;
        private List<Rule> rules;

        public ReceiptCreditReceivePaymentByCreditCardRules(IBookOfAccountService<Receipt, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)Status.Complete).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)MethodPayment.CreditCard).ToString()),
            };

        }

        public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {


            if (RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                // Both branches post the same key 113 debit first. For example, Collected 1000
                // with PaymentWithHeld 0 gives one debit of 1000, while PaymentWithHeld 30 adds a
                // 30 debit on key 106.
                if (document.Current.PaymentWithHeld > 0)
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[113], document.Current.Collected.ToRounding());
                    _bookService.AddDebit(document, _systemChartOfAccounts[106], document.Current.PaymentWithHeld.ToRounding());
                }
                else
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[113], document.Current.Collected.ToRounding());
                }
            }

        }
    }
}
