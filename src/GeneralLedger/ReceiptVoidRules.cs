/*
 * Voids the ledger entries of a receipt whose status is Void and which is not flagged deleted.
 * When both rules pass, Compile hands the Receipt document type and the receipt id to the book
 * service's Void call. The chart map, summary, mode and previous status are not read.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class ReceiptVoidRules : IRuleEngine<Receipt, MongoDocument>
    {
        IBookOfAccountService<Receipt, MongoDocument> _bookService;
        private List<Rule> rules;

        public ReceiptVoidRules(IBookOfAccountService<Receipt, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)Status.Void).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
            };

        }

        public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {

            // There is no previous-status check, so each Compile call on a Void receipt repeats
            // the Void request.
            if (RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                _bookService.Void(DocumentTypes.Receipt, document.Current.Id);
            }

        }

    }
}
