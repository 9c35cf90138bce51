/*
 * Removes a purchase's payment-history postings once the purchase is flagged deleted. The rule
 * list holds one condition, Current.IsDelete equal to true, and Compile rebuilds the predicates
 * from it on each call. Every predicate must pass before the book service's Delete runs for
 * PurchasesHistoryPayment and the purchase id.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class PurchaseDeleteRules : IRuleEngine<Purchase, MongoDocument>
    {
        private IBookOfAccountService<Purchase, MongoDocument> _bookService;
        private List<Rule> rules;
        private int rowAffected;
        public PurchaseDeleteRules(IBookOfAccountService<Purchase, MongoDocument> bookService)
        {
            rules = new List<Rule>()
            {
                new Rule("Current.IsDelete", ExpressionType.Equal, "true"),
            };
            _bookService = bookService;
        }

        public void Compile(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<Purchase, MongoDocument>>(rules).All(rule => rule(document)))
            {

                // The count Delete returns is summed into rowAffected across calls on this
                // instance.
                rowAffected += _bookService.Delete(DocumentTypes.PurchasesHistoryPayment, document.Current.Id);
            }
        }
    }
}
