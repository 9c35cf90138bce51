using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// Reverses the payment posting when a cash invoice returns from Paid to Active (unpaid).
    /// </summary>
    public class CashInvoiceResetPaymentRules : IRuleEngine<CashInvoice, MongoDocument>
    {
        private IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        private List<Rule> rules;
        private int rowAffected = 0;

        public CashInvoiceResetPaymentRules(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            rules = new List<Rule>() {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)CashInvoiceStatus.Active).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
            };
            _bookService = bookService;
         
        }

        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts,  CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules);
            // Both the earlier status (Paid) and the current status (Active) are needed, so an
            // invoice that was already Active never voids a payment.
            if (previouseStatus == (int)CashInvoiceStatus.Paid
                && compiledRules.All(rule => rule(document)))
            {
                rowAffected +=  _bookService.VoidPayment(DocumentTypes.Collection, DocumentTypes.CashInvoice, document.Current.Id);
                // rowAffected builds up over the instance's lifetime, so once any call has voided
                // a row, later calls report OK even if they void nothing.
                document.Current.RuleCompileStatus = rowAffected > 0 ? RuleCompileStatus.OK : RuleCompileStatus.Error;
            }   
                
        }
    }
}
