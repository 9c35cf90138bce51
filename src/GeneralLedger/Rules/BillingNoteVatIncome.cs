/*
 * Credits the VAT account with the summary's VAT value for a billing note that is not void,
 * deleted or batched, and whose status matches the caller's previous status. The fixed rules are
 * built once, and each call adds the status rule to a copy of them.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BillingNoteVatIncome : IRuleEngine<BillingNote, MongoDocument>
    {
        private IBookOfAccountService<BillingNote, MongoDocument> _bookService;
        private List<Rule> _rules;
        public BillingNoteVatIncome(IBookOfAccountService<BillingNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule>
            {
               new Rule($"{RuleParam.Current}.{RuleParam.Status}",ExpressionType.NotEqual,((int)BillingNoteStatus.Void).ToString()),
               new Rule($"{RuleParam.Current}.{RuleParam.IsDelete}",ExpressionType.Equal,"false"),
               new Rule($"{RuleParam.Current}.{RuleParam.IsBatchDocument}",ExpressionType.Equal,"false"),
            };
        }
        public void Compile(IDocumentModel<BillingNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary = null, int previouseStatus = 0)
        {
            // Copying _rules before adding the status rule keeps the shared list free of earlier
            // calls' statuses.
            var rules = new List<Rule>(_rules) { new Rule($"{RuleParam.Current}.{RuleParam.Status}",ExpressionType.Equal,previouseStatus.ToString()) };
            if (RuleEngine.CompileRule<IDocumentModel<BillingNote, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // The credit is added even when the VAT value is zero, since this method does not
                // filter it. documentSummary must not be null for a note that passes the rules.
                _bookService.AddCredit(document, _systemChartOfAccounts[(int)AccountTypeMapping.VAT], documentSummary.VatRateValue.ToRounding(2));

            }
        }
    }
}
