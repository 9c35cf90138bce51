/*
 * Posts the credit side of the IO journal entry for a live, undeleted batch tax filing. It credits
 * the absolute buy VAT total to system account key 119 and dates the entry at the last second of
 * the claim month. It runs alongside BatchTaxFilingDebitRules, which posts the matching debit for
 * the same amount.
 */
using System;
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
    public class BatchTaxFilingCreditRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private List<Rule> rules;

        public BatchTaxFilingCreditRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.IsDelete", ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<BatchTaxFiling, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The rule list is compiled again on every call, and the entry is posted only when
            // every compiled predicate returns true for the document.
            if (RuleEngine.CompileRule<IDocumentModel<BatchTaxFiling, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // The date snaps to the end of the claim month: the first of the month, plus one
                // month, minus one second. A claim on the 15th of a 30-day month becomes the 30th
                // at 23:59:59.
                _bookService.DocumentDate = new DateTime(document.Current.ClaimDate.Year, document.Current.ClaimDate.Month, 1, 0, 0, 0, 0).AddMonths(1).AddSeconds(-1);
                _bookService.GLdocumentType = DocumentTypes.IO;
                // The indexer throws if key 119 is missing from the chart map. Math.Abs drops the
                // sign, so a negative buy VAT total is still posted as a credit.
                _bookService.AddCredit(document, _systemChartOfAccounts[119], Math.Abs(document.Current.TotalBuyVatValue).ToRounding());
            }
        }
    }
}
