/*
 * Posts the receivable debit for a published invoice paid by credit card. The constructor builds a
 * fixed rule list once. Compile checks every rule against the document and acts only if all of
 * them pass. On a match it sets the shared book service's GLdocumentType and DocumentDate, then
 * adds a single debit, so the service keeps those values after the call.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class TaxInvoiceCreditCardRules : IRuleEngine<Invoice, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<Invoice, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> rules;
        public TaxInvoiceCreditCardRules(IBookOfAccountService<Invoice, Data.Models.Mongo.MongoDocument> bookService)
        {
            _bookService = bookService;
            // Rules compare property paths with string constants, so enum members are written as
            // their integer text. A document matches when it is not deleted, is Published, is paid
            // by credit card, and has a credit type other than Cash or BankTransferSME.
            rules = new List<Rule>(){
                new Rule("CurrentJson.CreditType",ExpressionType.NotEqual ,((int)CreditTypes.Cash).ToString()),
                new Rule("CurrentJson.CreditType",ExpressionType.NotEqual ,((int)CreditTypes.BankTransferSME).ToString()),
                new Rule("Current.Status",ExpressionType.Equal ,((int)InvoiceStatus.Published).ToString()),
                new Rule("Current.MethodPayment.Value",ExpressionType.Equal ,((int)PaymentMethod.CreditCard).ToString()),
                new Rule("Current.IsDelete",ExpressionType.Equal ,"false")
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Invoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            // All stops at the first predicate that returns false, so a single failing rule means
            // nothing is posted.
            var matched = RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Invoice, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document));
            if (matched)
            {
                _bookService.GLdocumentType = DocumentTypes.TaxInvoice;
                // DatePayment is read through .Value, so a matching invoice with no payment date
                // throws InvalidOperationException.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                // The debit is the collected amount rounded to two places. If
                // AccountReceivableCrediteCard is not a key in the chart map, the indexer throws
                // KeyNotFoundException.
                _bookService.AddDebit(document, _systemChartOfAccounts[(int)AccountTypeMapping.AccountReceivableCrediteCard], document.Current.Collected.ToRounding(2));
            }
        }
    }
}
