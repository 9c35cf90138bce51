/*
 * Voids a cash invoice's ledger postings when its current status is Void and it is not deleted. It
 * does this by passing the cash invoice type and the invoice's Id to the book service.
 */
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Dallanix.Logic.GeneralLedger
{
    public class CashInvoiceVoidRules : IRuleEngine<CashInvoice, MongoDocument>
    {
        private IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        private List<Rule> rules;
        public CashInvoiceVoidRules(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>() {
               new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)CashInvoiceStatus.Void).ToString()),
               new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
             };
        }

        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The previous status is not checked here, unlike in the reset rules. So every compile
            // of a Void, undeleted invoice calls Void, not just the first change to Void.
            if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.Void(DocumentTypes.CashInvoice, document.Current.Id);
            }
        }
    }
}
