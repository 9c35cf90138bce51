/*
 * Removes the ledger lines of a batch tax filing once it is flagged as deleted. It is the only
 * rule attached to BatchTaxFilingRule that acts on deleted documents.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger.Interfaces;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BatchTaxFilingDeleteRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private List<Rule> rules;
        private int rowAffected;
        public BatchTaxFilingDeleteRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService)
        {
            // This rule matches IsDelete equal to "true", the opposite of the debit and credit
            // rules. As a result, a single document triggers either the delete path or the posting
            // path.
            rules = new List<Rule>()
            {
                new Rule("Current.IsDelete", ExpressionType.Equal, "true")
            };
            _bookService = bookService;
        }
        public void Compile(IDocumentModel<BatchTaxFiling, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<BatchTaxFiling, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // Lines are removed by document type and filing id, and the count that Delete
                // returns is added to the running total.
                rowAffected += _bookService.Delete(DocumentTypes.BatchTaxFiling, document.Current.Id);
            }
        }
    }
}
