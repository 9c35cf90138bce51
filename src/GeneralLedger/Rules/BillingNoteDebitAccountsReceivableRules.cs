/*
 * Adds the accounts receivable debit for a billing note that is not void, not deleted and not part
 * of a batch, and whose status equals the previous status the caller passes. The fixed rules are
 * built once. Compile extends a copy of them with the status check, and when all rules pass it
 * sets the book service's document type and date. It then debits the summary's grand total,
 * rounded to two places.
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
    public class BillingNoteDebitAccountsReceivableRules : IRuleEngine<BillingNote, MongoDocument>
    {
        private IBookOfAccountService<BillingNote, MongoDocument> _bookService;
        private List<Rule> rules;
        public BillingNoteDebitAccountsReceivableRules(IBookOfAccountService<BillingNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule> {
                new Rule($"{RuleParam.Current}.{RuleParam.Status}",ExpressionType.NotEqual,((int)BillingNoteStatus.Void).ToString()),
                new Rule($"{RuleParam.Current}.{RuleParam.IsDelete}",ExpressionType.Equal,"false"),
                new Rule($"{RuleParam.Current}.{RuleParam.IsBatchDocument}",ExpressionType.Equal,"false")
           };
        }
        public void Compile(IDocumentModel<BillingNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary = null, int previouseStatus = 0)
        {
            // The status rule is added to a per-call copy of the shared list, so each call checks
            // only its own previous status.
            var compileRules = new List<Rule>(rules) { new Rule($"{RuleParam.Current}.{RuleParam.Status}", ExpressionType.Equal, previouseStatus.ToString()) };
            if (RuleEngine.CompileRule<IDocumentModel<BillingNote, MongoDocument>>(compileRules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.BillingNote;
                _bookService.DocumentDate = document.Current.PublishedOn;
                // documentSummary defaults to null in the signature, so a caller whose note passes
                // the rules must supply a summary or this dereference throws.
                _bookService.AddDebit(document, _systemChartOfAccounts[MasterChartOfAccountIds.AccountReceivable], documentSummary.GrandTotal.ToRounding(2));
            }

        }
    }
}
