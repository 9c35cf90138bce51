/*
 * Removes a cash invoice's ledger postings once the invoice is marked deleted. The constructor
 * holds one rule on Current.IsDelete, and Compile checks it and then calls the book service's
 * Delete with the cash invoice type and the invoice's Id.
 */
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class CashInvoiceDeleteRules : IRuleEngine<CashInvoice, MongoDocument>
    {
        private IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        private int rowAffected;
        private List<Rule> rules;
        public CashInvoiceDeleteRules(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>() {
               new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "true"),
             };
        }

        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The rules are compiled again on every call, and with one rule in the list, All
            // passes only when IsDelete matches true.
            if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                rowAffected += _bookService.Delete(DocumentTypes.CashInvoice, document.Current.Id);

            }
        }
    }
}
