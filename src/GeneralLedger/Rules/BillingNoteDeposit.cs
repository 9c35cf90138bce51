/*
 * Credits the deposit account when a billing note is not deleted, marks an increasing deposit, and
 * has a status that matches the caller's previous status. Compile first fills a missing deposit
 * type with Nothing, then checks the fixed rules plus a per-call status rule. On success it
 * credits an amount that depends on whether the note's prices include VAT.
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
    public class BillingNoteDeposit : IRuleEngine<BillingNote, MongoDocument>
    {
        private IBookOfAccountService<BillingNote, MongoDocument> _bookService;
        private List<Rule> _rules;
        public BillingNoteDeposit(IBookOfAccountService<BillingNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule>
            {
               new Rule($"{RuleParam.Current}.{RuleParam.IsDelete}",ExpressionType.Equal,"false"),
               new Rule($"{RuleParam.CurrentJson}.{RuleParam.DepositDocumentType}.{RuleParam.Value}",ExpressionType.Equal,((int)DepositDocumentType.IncreasingDeposit).ToString()),
            };
        }
        public void Compile(IDocumentModel<BillingNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary = null, int previouseStatus = 0)
        {
            // A null deposit type is replaced with Nothing on the caller's own document, and the
            // change remains after this returns. This gives the deposit-type rule a value to
            // compare, and Nothing fails the increasing-deposit comparison.
            if (document.CurrentJson != null)
            {
                if (document.CurrentJson.DepositDocumentType == null)
                {
                    document.CurrentJson.DepositDocumentType = DepositDocumentType.Nothing;
                }
            }
            // The status rule is added to a fresh copy, so _rules stays the same from one call to
            // the next.
            var rules = new List<Rule>(_rules) { new Rule($"{RuleParam.Current}.{RuleParam.Status}",ExpressionType.Equal,previouseStatus.ToString()) };
            if (RuleEngine.CompileRule<IDocumentModel<BillingNote, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // With VAT-inclusive prices, the excluding-VAT value is credited so the VAT part
                // is left out; otherwise the plain total is credited. Both amounts are rounded to
                // two places.
                if (document.CurrentJson.IsVatInclusive)
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)AccountTypeMapping.DEPOSIT], documentSummary.ExcludingVatValue.ToRounding(2));
                }
                else
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)AccountTypeMapping.DEPOSIT], documentSummary.Total.ToRounding(2));
                }
            }
        }
    }
}
