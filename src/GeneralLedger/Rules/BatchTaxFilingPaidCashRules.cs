/*
 * Posts the general-ledger side of paying a batch tax filing in cash. Compile checks the filing
 * against three fixed rules. Only when all of them pass does it configure the shared book service
 * and add one credit line, for the collected amount, to the system account keyed 100. Nothing is
 * debited in this class.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BatchTaxFilingPaidCashRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        /// <summary>
        /// Built once in the constructor: status must equal Paid, Value must exceed zero and the
        /// payment method must be Cash, each expected value written as the enum's integer in string
        /// form.
        /// </summary>
        private List<Rule> rules;
        private IContactService _contactService;

        public BatchTaxFilingPaidCashRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService, IContactService contactService)
        {
            _bookService = bookService;
            rules = new List<Rule> {
                                        new Rule("Current.Status",ExpressionType.Equal,((int)BatchTaxFilingStatus.Paid).ToString()),
                                        new Rule("Current.Value",ExpressionType.GreaterThan,"0"),
                                        new Rule("Current.MethodPayment.Value",ExpressionType.Equal,((int)BillPaymentMethods.Cash).ToString())
                                    };
            _contactService = contactService;
        }

        public void Compile(IDocumentModel<BatchTaxFiling, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // Each rule is compiled into a predicate over the document model. All stops at the
            // first one that fails, so a filing not paid in cash leaves the ledger untouched.
            var allow = RuleEngine.CompileRule<IDocumentModel<BatchTaxFiling, MongoDocument>>(rules).All(rule => rule(document));

            if (allow)
            {
                _bookService.IsPurchaseVATExtra = true;
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.GLdocumentType = DocumentTypes.GL;

                // The credit uses Collected, not Value, rounded to two places.
                _bookService.AddCredit(document, _systemChartOfAccounts[100], document.Current.Collected.ToRounding(2));
            }
        }
    }
}
