/*
 * Debits a completed receipt paid by cheque, choosing between chart keys 109 and 110 by comparing
 * the cheque's paid date with the payment date. A CheckDatePaid date after DatePayment goes to key
 * 110. A date on or before it, or no CheckDatePaid at all, goes to key 109. A positive
 * PaymentWithHeld adds a second debit to key 106 after the Collected debit, and all amounts pass
 * through ToRounding.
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
    public class ReceiptCreditReceivePaymentByChequeRules : IRuleEngine<Receipt, MongoDocument>
    {
        IBookOfAccountService<Receipt, MongoDocument> _bookService;
        private List<Rule> rules;

        public ReceiptCreditReceivePaymentByChequeRules(IBookOfAccountService<Receipt, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)Status.Complete).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)MethodPayment.Cheque).ToString()),
            };
        }

        public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {

            // Both rules must pass: Complete status and the Cheque method.
            if (RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
            if (document.Current.PaymentWithHeld > 0)
            {

                if (document.Current.CheckDatePaid != null)
                {
                    // Only CheckDatePaid is cut to its date part, while DatePayment is compared at
                    // its full value and must hold a value here, since reading Value on an empty
                    // nullable throws. For example, a cheque paid one day after the payment date
                    // posts to 110, and one paid on the same day posts to 109.
                    if (document.Current.CheckDatePaid.Value.Date > document.Current.DatePayment.Value)
                    {
                        _bookService.AddDebit(document, _systemChartOfAccounts[110], document.Current.Collected.ToRounding());
                    }
                    else
                    {
                        _bookService.AddDebit(document, _systemChartOfAccounts[109], document.Current.Collected.ToRounding());
                    }
                }
                else
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[109], document.Current.Collected.ToRounding());
                }

                // The withheld debit follows the Collected debit whichever of 109 or 110 that
                // debit used.
                _bookService.AddDebit(document, _systemChartOfAccounts[106], document.Current.PaymentWithHeld.ToRounding());
            }
            else
            {
                if (document.Current.CheckDatePaid != null)
                {
                    if (document.Current.CheckDatePaid.Value.Date > document.Current.DatePayment.Value)
                    {
                        _bookService.AddDebit(document, _systemChartOfAccounts[110], document.Current.Collected.ToRounding());
                        // Returning here stops the fall-through to the key 109 debit below, so the
                        // no-withholding path posts exactly one debit.
                        return;
                    }
                }
                // Reached when CheckDatePaid is null or is not later than DatePayment.
                _bookService.AddDebit(document, _systemChartOfAccounts[109], document.Current.Collected.ToRounding());
            }
            }

        }
    }
}
