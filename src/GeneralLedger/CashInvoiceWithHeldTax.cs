/*
 * Debits withheld tax on a collected cash invoice. The constructor builds three fixed rules:
 * status COLLECTED, PaymentWithHeld above zero, and a document that is not deleted. Compile checks
 * them as built, with no per-call status rule. When they pass, PaymentWithHeld is rounded and
 * debited to the account under key 106.
 */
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
    public class CashInvoiceWithHeldTax : IRuleEngine<CashInvoice, MongoDocument>
    {
        IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        List<Rule> _rules;
        public CashInvoiceWithHeldTax(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule>{
                    new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int) DocumentStatus.COLLECTED).ToString()),
                    new Rule("Current.PaymentWithHeld", System.Linq.Expressions.ExpressionType.GreaterThan, "0"),
                    new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
             };
        }
        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(_rules).All(rule => rule(document)))
            {
                // Key 106 must exist in the chart map, otherwise the dictionary indexer throws.
                _bookService.AddDebit(document, _systemChartOfAccounts[106], document.Current.PaymentWithHeld.ToRounding(2));
            }
        }
    }
}
