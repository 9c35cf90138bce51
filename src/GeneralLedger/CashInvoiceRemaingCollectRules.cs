/*
 * Hands a collected cash invoice's grand total to the book service to post the remaining
 * collection. Only status COLLECTED and a not-deleted document are checked; the payment method is
 * not. The collection type and payment date are set on the service first. It then receives the
 * Current entity and the whole system chart map, so the choice of accounts is left to
 * AddRemainingCollection.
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

    public class CashInvoiceRemaingCollectRules : IRuleEngine<CashInvoice, MongoDocument>
    {
        IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        List<Rule> rules;
        public CashInvoiceRemaingCollectRules(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>{
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int) DocumentStatus.COLLECTED).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
            };
        }
        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.Collection;
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                // GrandTotal is passed without the ToRounding(2) step that the debit rules apply.
                _bookService.AddRemainingCollection(document.Current, _systemChartOfAccounts, documentSummary.GrandTotal);
            }
        }
    }
}
