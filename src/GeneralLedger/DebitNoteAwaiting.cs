/*
 * Books the general-ledger lines for a debit note that is still in a pre-approval state. Compile
 * adds one rule to the fixed set, requiring the current status to equal the previouseStatus
 * argument. So the lines are booked only when the caller passes the status the document already
 * has, and the status is none of Void, Approved, PartialLinking or CompletedLinking. The posting
 * debits the grand total, credits sales per chart account, and credits VAT.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class DebitNoteAwaiting : IRuleEngine<DebitNote, MongoDocument>
    {
        private IBookOfAccountService<DebitNote, MongoDocument> _bookService;
        private List<Rule> rules;
        int rowAffected = 0;
        public DebitNoteAwaiting(IBookOfAccountService<DebitNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            this.rules = new List<Rule>() {
               new Rule("Current.Status",ExpressionType.NotEqual,((int)DebitNoteStatus.Void).ToString()),
               new Rule("Current.Status",ExpressionType.NotEqual,((int)DebitNoteStatus.Approved).ToString()),
               new Rule("Current.Status",ExpressionType.NotEqual,((int)DebitNoteStatus.PartialLinking).ToString()),
               new Rule("Current.Status",ExpressionType.NotEqual,((int)DebitNoteStatus.CompletedLinking).ToString())
            };
        }

        public void Compile(IDocumentModel<DebitNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The shared rule list is copied so the per-call status rule does not build up in the
            // field across calls.
            var compileRules = new List<Rule>(rules);
            // For example, a rerun that sets Status to Awaiting and passes that same integer makes
            // this rule pass.
            compileRules.Add(new Rule("Current.Status", ExpressionType.Equal, ((int)previouseStatus).ToString()));
            if (RuleEngine.CompileRule<IDocumentModel<DebitNote, MongoDocument>>(compileRules).All((rule) => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.DebitNote;
                // The posting date is PublishedOn, and the cast fails if it is not set.
                _bookService.DocumentDate = (DateTime)document.Current.PublishedOn;
                _bookService.AddDebit(document, _systemChartOfAccounts[101], documentSummary.GrandTotal.ToRounding());
                // Product lines are grouped by their sell chart account, and each group's amount
                // before VAT is summed and then rounded; lines of 100 and 50 on account A and 30
                // on account B give credits of 150 to A and 30 to B.
                foreach (var p in documentSummary.DocumentProducItemSummary.GroupBy(a => a.ProductItem.SellChartOfAccountId).Select(b => new { id = b.Key, total = b.Sum(c => c.TotalWithOutVat).ToRounding() }))
                {
                    _bookService.AddCredit(document, p.id, p.total);
                }
                // VAT is credited separately to the account keyed 104.
                _bookService.AddCredit(document, _systemChartOfAccounts[104], documentSummary.VatRateValue.ToRounding());
            }

        }
    }
}
