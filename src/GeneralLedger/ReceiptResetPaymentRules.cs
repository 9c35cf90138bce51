using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// When a completed receipt goes back to APPROVED (unpaid), voids the payment entries linked to it.
    /// </summary>
    public class ReceiptResetPaymentRules : IRuleEngine<Receipt, MongoDocument>
    {
        IBookOfAccountService<Receipt, MongoDocument> _bookService;
        private List<Rule> rules;
        public ReceiptResetPaymentRules(IBookOfAccountService<Receipt, MongoDocument> bookService)
        {
            rules = new List<Rule>
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)ReceiptStatus.APPROVED).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
            };
            _bookService = bookService;
        }

        public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var logic = RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules);
            // The previous status must be Complete, so a receipt that was already APPROVED leaves
            // its entries untouched.
            if (previouseStatus == (int)Status.Complete
                && logic.All(rule => rule.Invoke(document)))
            {
                // The payment's entry type (JournalDocumentType, as ReceiptRemaingCollectRules posts
                // it) and the Receipt it references are passed.
                _bookService.VoidPayment(DocumentTypes.JournalDocumentType, DocumentTypes.Receipt, document.Current.Id);
            }
        }
    }
}
