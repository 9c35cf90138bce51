/*
 * Debits the deposit account when a billing note is not deleted, marks a reduce deposit, and has a
 * status that matches the caller's previous status. Compile fills a missing deposit type with
 * Nothing and checks the fixed rules plus a per-call status rule. On success it debits the deposit
 * amount rounded to two places, minus the first VAT value when prices include VAT.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BillingNoteReverseDeposit : IRuleEngine<BillingNote, MongoDocument>
    {
        private IBookOfAccountService<BillingNote, MongoDocument> _bookService;
        private List<Rule> _rules;
        public BillingNoteReverseDeposit(IBookOfAccountService<BillingNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule>
            {
               new Rule($"{RuleParam.Current}.{RuleParam.IsDelete}",ExpressionType.Equal,"false"),
               new Rule($"{RuleParam.CurrentJson}.{RuleParam.DepositDocumentType}.{RuleParam.Value}",ExpressionType.Equal,((int)DepositDocumentType.ReduceDeposit).ToString()),
            };
        }
        public void Compile(IDocumentModel<BillingNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary = null, int previouseStatus = 0)
        {
            // Filling a null deposit type with Nothing, on the caller's document, gives the
            // reduce-deposit rule a value to compare, and Nothing fails that comparison.
            if (document.CurrentJson != null)
            {
                if (document.CurrentJson.DepositDocumentType == null)
                {
                    document.CurrentJson.DepositDocumentType = DepositDocumentType.Nothing;
                }
            }
            var rules = new List<Rule>(_rules) { new Rule($"{RuleParam.Current}.{RuleParam.Status}",ExpressionType.Equal,previouseStatus.ToString()) };
            if (RuleEngine.CompileRule<IDocumentModel<BillingNote, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // DepositAmount is read through Value, so a note that passes the rules must have
                // it set or this line throws.
                var deposited = document.CurrentJson.DepositAmount.Value.ToRounding(2);
                // For VAT-inclusive notes the rounded first VAT value is subtracted, so a deposit
                // of 1070 with 70 VAT debits 1000. This mirrors the VAT-exclusive credit that
                // BillingNoteDeposit books for inclusive notes.
                if (document.CurrentJson.IsVatInclusive)
                {
                    deposited -= document.CurrentJson.DepositFirstVatValue.Value.ToRounding(2);
                }
                    _bookService.AddDebit(document, _systemChartOfAccounts[(int)AccountTypeMapping.DEPOSIT], deposited);
            }
        }
    }
}
