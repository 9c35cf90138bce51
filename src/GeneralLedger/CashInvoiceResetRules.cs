/*
 * Re-opens the ledger of a cash invoice that moves from Void back to Awaiting. Compile checks the
 * stored rules (status Awaiting, not deleted) together with the previous status. Only when all of
 * them hold does it set the book service's GLdocumentType to Payment and call Reset with the whole
 * document.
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
    public class CashInvoiceResetRules : IRuleEngine<CashInvoice, MongoDocument>
    {
        private IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        private List<Rule> rules;
        public CashInvoiceResetRules(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>() {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)CashInvoiceStatus.Awaiting).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts,  CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules);
            // Both checks are needed. An invoice that was already Awaiting, or that reached
            // Awaiting from any status other than Void, is left untouched.
            if (previouseStatus == (int)CashInvoiceStatus.Void
                && compiledRules.All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.Payment;
                _bookService.Reset(document);
            }
        }
    }
}
