/*
 * Posts the debit side of the IO journal entry for an undeleted batch tax filing. It debits the
 * absolute buy VAT total to system account key 118, dated at the end of the claim month. This
 * mirrors BatchTaxFilingCreditRules, which credits the same amount to key 119.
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
    public class BatchTaxFilingDebitRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private List<Rule> rules;

        public BatchTaxFilingDebitRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>()
            {
                new Rule("Current.IsDelete", ExpressionType.Equal, "false")
            };
        }

        public void Compile(IDocumentModel<BatchTaxFiling, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<BatchTaxFiling, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // This uses the same end-of-month date as the credit rule, so both lines of the
                // entry fall on the month's last second, 23:59:59.
                _bookService.DocumentDate = new DateTime(document.Current.ClaimDate.Year, document.Current.ClaimDate.Month, 1, 0, 0, 0, 0).AddMonths(1).AddSeconds(-1);
                _bookService.GLdocumentType = DocumentTypes.IO;
                // The indexer throws if key 118 is missing. Because the sign is dropped, this
                // debit always matches the credit posted to key 119.
                _bookService.AddDebit(document, _systemChartOfAccounts[118], Math.Abs(document.Current.TotalBuyVatValue).ToRounding());
            }
        }
    }
}
