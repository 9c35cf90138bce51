/*
 * Resets the book-of-account postings of a receipt that was partially paid before this save, as
 * long as it is not deleted. The one rule checks deletion, and the previous status comes from the
 * caller.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class ReceiptResetRules : IRuleEngine<Receipt,MongoDocument>
    {
        private IBookOfAccountService<Receipt,MongoDocument> _bookService;
        private List<Rule> rules;

        public ReceiptResetRules(IBookOfAccountService<Receipt, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
            {
               new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal,"false"),
            };
        }
        public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var isValidate = RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules)
                .All(rule => rule.Invoke(document));

            // This reads the caller's previous status, not the document's current one, so it fires
            // whatever the new status is, for example partial before and paid now. The rule list
            // is still evaluated even when the previous status already rules the reset out.
            if (previouseStatus == (int)ReceiptStatus.PARTIAL && isValidate)
            {
                _bookService.GLdocumentType = DocumentTypes.JournalDocumentType;
                _bookService.Reset(document);
            }
        }
    }
}
