/*
 * Removes the ledger entries of a deleted debit note. The single rule needs IsDelete to be true,
 * with no check on status. When it passes, the book service's Delete is called with the
 * DeleteDebitNote document type and the note's id.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class DebitNoteDeleteRules : IRuleEngine<DebitNote, MongoDocument>
    {
        private IBookOfAccountService<DebitNote, MongoDocument> _bookService;
        private List<Rule> rules;
        public DebitNoteDeleteRules(IBookOfAccountService<DebitNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            this.rules = new List<Rule>() {
               new Rule("Current.IsDelete",ExpressionType.Equal,"true")
            };
        }

        public void Compile(IDocumentModel<DebitNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<DebitNote, MongoDocument>>(rules).All((rule) => rule(document)))
            {
                // The delete is keyed by document type and id only, so no chart accounts or totals
                // are used.
                _bookService.Delete(DocumentTypes.DeleteDebitNote, document.Current.Id);
            }

        }
    }
}
