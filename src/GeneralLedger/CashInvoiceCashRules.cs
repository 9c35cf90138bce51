/*
 * Debits the cash account for a paid cash invoice. It fires when Status is Paid, MethodPayment is
 * Cash and the invoice is not deleted. It then sets the journal type to CashSales, dates the entry
 * with the payment date, and debits system key 100 with the collected amount.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class CashInvoiceCashRules : IRuleEngine<Data.Models.CashInvoice, Data.Models.Mongo.MongoDocument>
    {
        IBookOfAccountService<Data.Models.CashInvoice, MongoDocument> _bookService = null;
        private List<Rule> rules = null;

        public CashInvoiceCashRules(IBookOfAccountService<Data.Models.CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            // The three conditions are ANDed by the All call in Compile; a deleted invoice never
            // posts even when it is Paid by cash.
            rules = new List<Rule>()
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)CashInvoiceStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)MethodOfPayment.Cash).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Models.CashInvoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Models.CashInvoice, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.CashSales;
                // DatePayment must be set once the conditions pass, since .Value on an empty date
                // throws before the debit is added.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                // The debit uses the invoice's Collected amount passed through ToRounding(2), not
                // a total from the document summary.
                _bookService.AddDebit(document, _systemChartOfAccounts[100], document.Current.Collected.ToRounding(2));
            }
        }

    }
}
