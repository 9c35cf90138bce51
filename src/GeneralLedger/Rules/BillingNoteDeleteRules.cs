/*
 * Removes a billing note's book-of-account entries when the note is deleted. On each call, Compile
 * turns the two rules into predicates over the document model. Only when every predicate holds
 * (the current note is flagged deleted and is not a batch document) does it ask the book service
 * to delete entries under the BillingNote type for the note's id.
 */
namespace Dallanix.Logic.GeneralLedger.Rules
{
    using Data;
    using Data.Models.DocumentModels;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    public class BillingNoteDeleteRules :
        IRuleEngine<BillingNote, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<BillingNote, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> rules;

        public BillingNoteDeleteRules(IBookOfAccountService<BillingNote, Data.Models.Mongo.MongoDocument> bookService)
        {
            this._bookService = bookService;

            // Each rule names a property path on the document model, a comparison and the expected
            // value as a string; batch documents fail the second rule and are left alone.
            rules = new List<Rule>
            {
                new Rule("Current.IsDelete", ExpressionType.Equal, "true")
                , new Rule("Current.IsBatchDocument", ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<BillingNote, Data.Models.Mongo.MongoDocument> document
            , IDictionary<int, long> _systemChartOfAccounts
            , CreateUpdateMode mode
            , Logic.Models.DocumentSummary documentSummary
            , int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<BillingNote, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                _bookService.Delete(DocumentTypes.BillingNote, document.Current.Id);
            }
        }
    }
}
