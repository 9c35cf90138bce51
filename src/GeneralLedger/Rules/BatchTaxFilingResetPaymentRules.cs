/*
 * Voids the GL payment lines of a batch tax filing. The filing's previous status must have been
 * Paid, and the document must now be undeleted with status 1. Before the void, it sets the
 * purchase VAT flag on the shared book service to true.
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
    /// <summary>
    /// Voids the payment lines (GL) of a filing that was Paid and now has status 1 while still not
    /// deleted.
    /// </summary>
    public class BatchTaxFilingResetPaymentRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private List<Rule> rules;
        private int rowAffected;

        public BatchTaxFilingResetPaymentRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService)
        {

            // Both rules must hold, because Compile requires All of them. The rule values are
            // strings: "1" and "false".
            rules = new List<Rule>()
            {
                new Rule("Current.Status", ExpressionType.Equal, "1"),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false")
            };
            _bookService = bookService;
        }
        public void Compile(IDocumentModel<BatchTaxFiling, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<BatchTaxFiling, MongoDocument>>(rules);
            // The previous status is passed in by the caller rather than read from the document.
            // The rules are compiled first, but they are run only when the previous status was
            // Paid.
            if (previouseStatus == (int)DocumentStatus.Paid && compiledRules.All(rule => rule(document)))
            {
                // The flag stays true on the book service after this call, so any rule later using
                // the same instance sees true.
                _bookService.IsPurchaseVATExtra = true;
                // Only lines of type GL that belong to this BatchTaxFiling id are voided.
                rowAffected += _bookService.VoidPayment(DocumentTypes.GL, DocumentTypes.BatchTaxFiling, document.Current.Id);
            }
        }
    }
}
