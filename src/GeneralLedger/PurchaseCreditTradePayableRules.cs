/*
 * Credits trade payable with the purchase's grand total. This happens when a submitted, undeleted
 * purchase is compiled with a previouseStatus equal to its current status. It stamps the
 * PurchaseAwait GL type and the PublishedOn date on the shared book service before posting,
 * alongside the debit entries from PurchaseDebitRules.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class PurchaseCreditTradePayableRules : IRuleEngine<Purchase, MongoDocument>
    {
        IBookOfAccountService<Purchase, MongoDocument> _bookService;

        List<Rule> rules;

        public PurchaseCreditTradePayableRules(IBookOfAccountService<Purchase, MongoDocument> bookService)
        {
            _bookService = bookService;

            // Both conditions are fixed at construction; the status one uses the integer value of
            // Submit as text.
            rules = new List<Rule>
            {
                new Rule("Current.Status", ExpressionType.Equal, ((int)PurchaseStatus.Submit).ToString()),
                 new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
        }

        public void Compile(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            // Added to a per-call copy. Together with the Submit rule, it only matches when
            // previouseStatus is also Submit.
            var compileRules = new List<Rule>(rules) { new Rule("Current.Status", ExpressionType.Equal, previouseStatus.ToString()) };
            
            if (RuleEngine.CompileRule<IDocumentModel<Purchase, MongoDocument>>(compileRules).All((rule) =>
                    rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.PurchaseAwait;
                _bookService.DocumentDate = document.Current.PublishedOn;

                // GrandTotal is taken from the caller's summary, not recomputed. In Rerun's Submit
                // pass the current StatusInt is passed as previouseStatus, so this line is reached
                // there.
                _bookService.AddCredit(document, _systemChartOfAccounts[MasterChartOfAccountIds.TradePayable], documentSummary.GrandTotal);

            }
        }
    }
}
