/*
 * Debits trade payable with the grand total when an undeleted purchase is Paid and its StatusInt
 * is greater than the previouseStatus passed in. It sets the PurchasePaid GL type and PublishedOn
 * date on the shared book service first. This is the reverse of the credit made by
 * PurchaseCreditTradePayableRules in the Submit stage.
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
    public class PurchaseDebitTradePayableRules : IRuleEngine<Purchase, MongoDocument>
    {
        IBookOfAccountService<Purchase, MongoDocument> _bookService;

        List<Rule> rules;

        public PurchaseDebitTradePayableRules(IBookOfAccountService<Purchase, MongoDocument> bookService)
        {
            _bookService = bookService;

            rules = new List<Rule>
            {
                new Rule("Current.Status", ExpressionType.Equal, ((int)PurchaseStatus.Paid).ToString()),
                 new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
        }

        public void Compile(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            // Added to a per-call copy. Posts only when the current status number is greater than
            // previouseStatus, as when Rerun passes Submit.
            var compileRules = new List<Rule>(rules) { new Rule("Current.StatusInt", ExpressionType.GreaterThan, previouseStatus.ToString()) };


            // Because the status must be Paid, a call passing Paid's own value as previouseStatus
            // posts nothing. Rerun's first pass, with the status forced to Submit, is also
            // rejected by the Paid rule.
            if (RuleEngine.CompileRule<IDocumentModel<Purchase, MongoDocument>>(compileRules).All((rule) =>
                    rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.PurchasePaid;
                _bookService.DocumentDate = document.Current.PublishedOn;

                _bookService.AddDebit(document, _systemChartOfAccounts[MasterChartOfAccountIds.TradePayable], documentSummary.GrandTotal);
            }
        }
    }
}
