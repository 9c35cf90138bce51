/*
 * Posts the debit lines of the TPA entry for an undeleted filing. It debits the absolute sell VAT
 * total to key 104. When the filing Value is negative, it also debits its absolute value to key
 * 152, which the credit rule credits for brought-forward amounts.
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
    public class BatchTaxFilingHistoryDebitRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private ICurrentProfile _currentProfile;
        private List<Rule> rules;

        public BatchTaxFilingHistoryDebitRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService, ICurrentProfile currentProfile)
        {
            _currentProfile = currentProfile;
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
                // The date is the last second of the claim month, the same date that the credit
                // rule uses for this entry.
                _bookService.DocumentDate = new DateTime(document.Current.ClaimDate.Year, document.Current.ClaimDate.Month, 1, 0, 0, 0, 0).AddMonths(1).AddSeconds(-1);
                _bookService.GLdocumentType = DocumentTypes.TPA;
                // Sell VAT is debited here, whereas the credit side uses buy VAT.
                _bookService.AddDebit(document, _systemChartOfAccounts[104], Math.Abs(document.Current.TotalSellVatValue).ToRounding());
                // A Value of zero adds no line on either side, since the credit side handles only
                // values above zero.
                if (document.Current.Value < 0)
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[152], Math.Abs(document.Current.Value).ToRounding());
                }
            }
        }
    }
}
