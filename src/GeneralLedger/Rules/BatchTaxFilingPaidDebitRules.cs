/*
 * Books the debit side of a paid batch tax filing into the system account keyed 153. Its rules
 * check only for Paid status and a positive Value, with no payment-method condition, so it matches
 * a paid filing whatever the method. The posting is dated at the end of the claim month, not at
 * the payment date.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BatchTaxFilingPaidDebitRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private List<Rule> rules;

        public BatchTaxFilingPaidDebitRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule> {
                                        new Rule("Current.Status",ExpressionType.Equal,((int)BatchTaxFilingStatus.Paid).ToString()),
                                        new Rule("Current.Value",ExpressionType.GreaterThan,"0")
                                    };
        }

        public void Compile(IDocumentModel<BatchTaxFiling, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var allow = RuleEngine.CompileRule<IDocumentModel<BatchTaxFiling, MongoDocument>>(rules).All(rule => rule(document));

            if (allow)
            {
                _bookService.IsPurchaseVATExtra = true;
                // The first of ClaimDate's month, plus one month, minus one second, gives 23:59:59
                // on that month's last day. A claim date in mid-February therefore lands on the
                // last second of February, leap years included.
                _bookService.DocumentDate = new DateTime(document.Current.ClaimDate.Year, document.Current.ClaimDate.Month, 1).AddMonths(1).AddSeconds(-1);
                _bookService.GLdocumentType = DocumentTypes.GL;

                // The absolute Value, rounded to two places, is debited; the rules have already
                // required Value to be above zero.
                _bookService.AddDebit(document, _systemChartOfAccounts[153], Math.Abs(document.Current.Value).ToRounding(2));
            }
        }
    }
}
