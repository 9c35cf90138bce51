/*
 * Re-posts a billing note's ledger entries when it leaves Void. Compile acts only when the status
 * before this change was Void and the current note is not Void, not deleted and not a batch
 * document. It then points the book service at the GLBillingNote journal type and calls Reset with
 * the document.
 */
namespace Dallanix.Logic.GeneralLedger.Rules
{
    using Data;
    using Data.Models.DocumentModels;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    public class BillingNoteResetRules :
        IRuleEngine<BillingNote, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<BillingNote, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> rules;

        public BillingNoteResetRules(IBookOfAccountService<BillingNote, Data.Models.Mongo.MongoDocument> bookService)
        {
            this._bookService = bookService;

            rules = new List<Rule>
            {
                new Rule("Current.Status", ExpressionType.NotEqual, ((int)BillingNoteStatus.Void).ToString())
                , new Rule("Current.IsDelete", ExpressionType.Equal, "false")
                , new Rule("Current.IsBatchDocument", ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<BillingNote, Data.Models.Mongo.MongoDocument> document
            , IDictionary<int, long> _systemChartOfAccounts
            , CreateUpdateMode mode
            , Logic.Models.DocumentSummary documentSummary
            , int previouseStatus)
        {
            var _rules = RuleEngine.CompileRule<IDocumentModel<BillingNote, Data.Models.Mongo.MongoDocument>>(rules);
            // previouseStatus is checked first, so a note that was not Void never reaches the
            // predicates. Moving from Void to an active status passes; Void to Void fails the
            // Status rule.
            if (previouseStatus == (int)BillingNoteStatus.Void
                && _rules.All(rule => rule.Invoke(document)))
            {
                // Assigned before Reset so the book service already holds this journal type when
                // Reset runs.
                _bookService.GLdocumentType = DocumentTypes.GLBillingNote;
                _bookService.Reset(document);
            }
        }
    }
}
