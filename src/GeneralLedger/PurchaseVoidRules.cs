/*
 * Voids a purchase's payment-history postings whenever its current status is OhNo.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class PurchaseVoidRules : IRuleEngine<Purchase, MongoDocument>
    {
        private IBookOfAccountService<Purchase, MongoDocument> _bookService;
        private List<Rule> rules;
        private int rowAffected;

        public PurchaseVoidRules(IBookOfAccountService<Purchase, MongoDocument> bookService)
        {
            // Unlike the other purchase rules, this list has no IsDelete condition and Compile
            // ignores previouseStatus. The void therefore runs on every Compile call while the
            // status is OhNo, whether or not the purchase is deleted, and even when it was already
            // OhNo.
            rules = new List<Rule>()
            {
                new Rule("Current.Status", ExpressionType.Equal, ((int)PaymentStatus.OhNo).ToString()),
            };
            _bookService = bookService;
        }

        public void Compile(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<Purchase, MongoDocument>>(rules).All(rule => rule(document)))
            {

                // The count Void returns accumulates in rowAffected.
                rowAffected += _bookService.Void(DocumentTypes.PurchasesHistoryPayment, document.Current.Id);
            }
        }
    }
}
