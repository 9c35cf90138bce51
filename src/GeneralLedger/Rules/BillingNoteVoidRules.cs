/*
 * Passes a billing note to the book service's void handling when the note is void, not deleted and
 * not part of a batch. Unlike the other billing note rules, it adds no previous-status check and
 * books no entries itself. It only calls Void with the billing note type and the note's id.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BillingNoteVoidRules : IRuleEngine<BillingNote, MongoDocument>
    {
        private IBookOfAccountService<BillingNote, MongoDocument> _bookService;
        private List<Rule> rules;
        public BillingNoteVoidRules(IBookOfAccountService<BillingNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule> {
                new Rule($"{RuleParam.Current}.{RuleParam.Status}",ExpressionType.Equal,((int)BillingNoteStatus.Void).ToString()),
                new Rule($"{RuleParam.Current}.{RuleParam.IsDelete}",ExpressionType.Equal,"false"),
                new Rule($"{RuleParam.Current}.{RuleParam.IsBatchDocument}",ExpressionType.Equal,"false"),
           };
        }
        public void Compile(IDocumentModel<BillingNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary = null, int previouseStatus = 0)
        {
            // No previous-status rule is added here, so previouseStatus has no effect on whether
            // the void runs.
            if (RuleEngine.CompileRule<IDocumentModel<BillingNote, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.Void(DocumentTypes.BillingNote, document.Current.Id);
            }
        }
    }
}
