/*
 * Removes a receipt's ledger entries once the receipt is flagged deleted. When the single IsDelete
 * rule passes, Compile asks the book service to delete the entries for the Receipt document type
 * and the receipt's id. It adds the returned count to rowAffected.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class ReceiptDeleteRules : IRuleEngine<Receipt, MongoDocument>
    {
        IBookOfAccountService<Receipt, MongoDocument> _bookService;
        /// <summary>
        /// Running total kept for the lifetime of this instance; it grows on each matching Compile
        /// and is not reset here.
        /// </summary>
        private int rowAffected;
        private List<Rule> rules;
        public ReceiptDeleteRules(IBookOfAccountService<Receipt, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
            {
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "true"),
            };
        }

        public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // Status is not checked, so a deleted receipt in any status takes this path.
            if (RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                rowAffected += _bookService.Delete(DocumentTypes.Receipt, document.Current.Id);

            }
        }



    }
}
