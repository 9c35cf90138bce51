/*
 * Resets the ledger postings of a debit note that was previously Void. Compile acts only when
 * previouseStatus is Void. The current document must also not be in CompletedLinking or
 * PartialLinking status and must not be deleted. Then it sets the book service's document type to
 * DebitNote and calls Reset on the document.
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
    public class DebitNoteResetRules : IRuleEngine<DebitNote, MongoDocument>
    {
        private IBookOfAccountService<DebitNote, MongoDocument> _bookService;
        private List<Rule> rules;
        public DebitNoteResetRules(IBookOfAccountService<DebitNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            this.rules = new List<Rule>() {
               new Rule("Current.Status",ExpressionType.NotEqual,((int)DebitNoteStatus.CompletedLinking).ToString()),
               new Rule("Current.Status",ExpressionType.NotEqual,((int)DebitNoteStatus.PartialLinking).ToString()),
               new Rule("Current.IsDelete",ExpressionType.Equal,"false")
            };
        }

        public void Compile(IDocumentModel<DebitNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The rules are compiled before the status check but only evaluated when the previous
            // status was Void.
            var ruleExtenstion = RuleEngine.CompileRule<IDocumentModel<DebitNote, MongoDocument>>(rules);
            if (previouseStatus == (int)DebitNoteStatus.Void)
            {
                if (ruleExtenstion.All((rule) => rule(document)) == true)
                {
                    // GLdocumentType is set before Reset, since the book service holds it as
                    // shared state.
                    _bookService.GLdocumentType = DocumentTypes.DebitNote;
                    _bookService.Reset(document);
                }
            }
        }
    }
}
