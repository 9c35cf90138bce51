/*
 * Posts the credit lines of the TPA entry for an undeleted filing. It credits the buy VAT to key
 * 118, the same key that the IO debit rule debits. Depending on its sign, it may also credit the
 * filing Value to 153 and the brought-forward amount to 152. BatchTaxFilingHistoryDebitRules posts
 * the debit lines of the same entry.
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
    public class BatchTaxFilingHistoryCreditRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private List<Rule> rules;

        public BatchTaxFilingHistoryCreditRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService)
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
                _bookService.DocumentDate = new DateTime(document.Current.ClaimDate.Year, document.Current.ClaimDate.Month, 1, 0, 0, 0, 0).AddMonths(1).AddSeconds(-1);
                // The TPA type tells these lines apart from the IO entry, which posts to the same
                // accounts and uses the same date.
                _bookService.GLdocumentType = DocumentTypes.TPA;
                _bookService.AddCredit(document, _systemChartOfAccounts[118], Math.Abs(document.Current.TotalBuyVatValue).ToRounding());
                // Only a positive Value is credited here. When Value is 500, 500 is credited to
                // key 153. When Value is -300, nothing is credited here, and the debit rule posts
                // 300 to key 152 instead.
                if (document.Current.Value > 0)
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[153], Math.Abs(document.Current.Value).ToRounding());
                }

                // A brought-forward amount of zero or less adds no line.
                if (document.Current.BroughtForward > 0)
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[152], Math.Abs(document.Current.BroughtForward).ToRounding());
                }
            }
        }
    }
}
