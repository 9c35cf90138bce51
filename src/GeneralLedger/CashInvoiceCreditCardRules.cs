/*
 * Posts the debit side of a credit-card collection on a cash invoice. The constructor fixes three
 * rules: status COLLECTED, payment method CREDIT_CARD, and a document that is not deleted. Compile
 * turns these rules into predicates. Only when each one holds for the document does it set the
 * collection type and payment date on the book service and debit the collected amount to the
 * account under key 113.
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

    public class CashInvoiceCreditCardRules : IRuleEngine<CashInvoice, MongoDocument>
    {
        IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        List<Rule> rules;
        public CashInvoiceCreditCardRules(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>{
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int) DocumentStatus.COLLECTED).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)MethodPaymentEnum.CREDIT_CARD).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
            };
        }
        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The rule list is compiled again on every call, and a single failing rule means
            // nothing is posted.
            if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.Collection;
                // DatePayment must have a value here, or reading Value throws.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.AddDebit(document, _systemChartOfAccounts[113], document.Current.Collected.ToRounding(2));
            }
        }
    }
}
