/*
 * Resets a purchase's billing postings when it moves from status OhNo back to Pending while not
 * deleted, running the book service's Reset under the PurchasesBilling document type.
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
    public class PurchaseResetRules : IRuleEngine<Purchase, MongoDocument>
    {
        private IBookOfAccountService<Purchase, MongoDocument> _bookService;
        private List<Rule> rules;
        public PurchaseResetRules(IBookOfAccountService<Purchase, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.Status", ExpressionType.Equal, ((int)PaymentStatus.Pending).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
        }

        public void Compile(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<Purchase, MongoDocument>>(rules);

            // For example, previouseStatus OhNo with Current.Status Pending passes, while a
            // previous status of Paid does not.
            if (previouseStatus == (int)PaymentStatus.OhNo && compiledRules.All(rule => rule(document)))
            {
                // The document type is set on the shared book service before Reset, so Reset runs
                // with PurchasesBilling rather than any type a previously run rule left on the
                // same service.
                _bookService.GLdocumentType = DocumentTypes.PurchasesBilling;
                _bookService.Reset(document);
            }
        }
    }
}
