/*
 * Voids the ledger entries of a debit note whose status is Void and that is not deleted. When both
 * rules pass, Compile calls the book service's Void with the DeleteDebitNote type and the note's
 * id. No lines are added here.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class DebitNoteVoidRules : IRuleEngine<DebitNote, MongoDocument>
    {
        private IBookOfAccountService<DebitNote, MongoDocument> _bookService;
        private List<Rule> rules;
        public DebitNoteVoidRules(IBookOfAccountService<DebitNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            this.rules = new List<Rule>() {
               new Rule("Current.Status",ExpressionType.Equal,((int)DebitNoteStatus.Void).ToString()),
               new Rule("Current.IsDelete",ExpressionType.Equal,"false")
            };
        }

        public void Compile(IDocumentModel<DebitNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // Deleted notes are left to the delete rules, since IsDelete must be false here.
            if (RuleEngine.CompileRule<IDocumentModel<DebitNote, MongoDocument>>(rules).All((rule) => rule(document)))
            {
                _bookService.Void(DocumentTypes.DeleteDebitNote, document.Current.Id);
            }

        }
    }
}
