/*
 * Calls the book service's Delete with the Depreciation document type and the document's Id
 * whenever the depreciation document is not flagged as deleted. No status is checked, so this runs
 * for every live document passed in.
 */
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class DepreciationResetRules : IRuleEngine<Dallanix.Data.Models.Depreciation, Dallanix.Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<Dallanix.Data.Models.Depreciation, Dallanix.Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> rules;

        public DepreciationResetRules(IBookOfAccountService<Dallanix.Data.Models.Depreciation, Dallanix.Data.Models.Mongo.MongoDocument> bookService)
        {
            _bookService = bookService;

            // The only condition is IsDelete equal to "false"; a document flagged as deleted skips
            // the Delete call.
            rules = new List<Rule>() {
                new Rule("Current.IsDelete", ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<Dallanix.Data.Models.Depreciation, Dallanix.Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<Dallanix.Data.Models.Depreciation, Dallanix.Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document)))
            {
                // Unlike the posting rules, no date or document type is set on the service first,
                // and nothing is added afterwards, so the Id alone selects what is removed.
                _bookService.Delete(DocumentTypes.Depreciation, document.Current.Id);
            }
        }
    }
}
