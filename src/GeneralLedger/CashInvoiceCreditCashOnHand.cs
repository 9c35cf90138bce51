/*
 * Credits the grand total of a collected cash invoice either to cash on hand or to unknown
 * debtors. Compile adds a per-call rule to the fixed ones (status COLLECTED, not deleted):
 * StatusInt must be greater than the previous status, so posting happens only when the status has
 * moved forward. The book service is then asked whether the invoice already holds a cash-on-hand
 * entry, and that answer picks the account credited.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using static Dallanix.Logic.Extensions.GeneralLedgerExtensions;

namespace Dallanix.Logic.GeneralLedger
{

    public class CashInvoiceCreditCashOnHand : IRuleEngine<CashInvoice, MongoDocument>
    {
        IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        List<Rule> _rules;
        public CashInvoiceCreditCashOnHand(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule> {
                    new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)DocumentStatus.COLLECTED).ToString()),
                    new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
                };
        }
        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // A copy is made so the per-call status rule never builds up in _rules. For example, a
            // previous status of 2 with StatusInt 3 passes, while equal values skip posting.
            var rules = new List<Rule>(_rules) { new Rule("Current.StatusInt", System.Linq.Expressions.ExpressionType.GreaterThan, previouseStatus.ToString()) };
             if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                var openingBalance = _bookService.IsContainCashOnHand(document.Current.Id, DocumentTypes.Invoice, _systemChartOfAccounts[(int)ChartOfAccountEnum.CashOnHand]);
                if (openingBalance)
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)ChartOfAccountEnum.CashOnHand], documentSummary.GrandTotal);
                }
                else
                {
                    // DebtorsUnknown is credited when IsContainCashOnHand reports false for this
                    // document's Id under DocumentTypes.Invoice and the CashOnHand account.
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)ChartOfAccountEnum.DebtorsUnknown], documentSummary.GrandTotal);
                }
            }
        }
    }
}
