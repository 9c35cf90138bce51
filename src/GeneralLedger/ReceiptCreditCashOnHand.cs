/*
 * Credits a completed, not-deleted receipt with the summary's GrandTotal when its status has risen
 * above the caller's previous status. The target account depends on the book service: if it
 * reports that the receipt already holds a CashOnHand entry, the credit goes to CashOnHand,
 * otherwise to DebtorsUnknown.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.GeneralLedger
{
    public class ReceiptCreditCashOnHand : IRuleEngine<Receipt, MongoDocument>
    {

        IBookOfAccountService<Receipt, MongoDocument> _bookService;
        private int rowAffected;
        /// <summary>
        /// Base rules, copied into a new list on each Compile call before the status-change rule is
        /// added.
        /// </summary>
        private List<Rule> _rules;

        public ReceiptCreditCashOnHand(IBookOfAccountService<Receipt, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule>
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)Status.Complete).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
            };

        }

        public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // A GreaterThan test on Current.StatusInt. For example, a previous status of 2 and a
            // current status of 3 passes, while an unchanged status, where previous equals
            // current, fails and nothing is posted.
            var rules = new List<Rule>(_rules) { new Rule("Current.StatusInt", System.Linq.Expressions.ExpressionType.GreaterThan, previouseStatus.ToString()) };


            if (RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                // The lookup is keyed by the receipt id, the Receipt document type and the
                // CashOnHand account id taken from the chart map.
                if (_bookService.IsContainCashOnHand(document.Current.Id, DocumentTypes.Receipt, _systemChartOfAccounts[(int)ChartOfAccountEnum.CashOnHand]))
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)ChartOfAccountEnum.CashOnHand], (documentSummary.GrandTotal));
                }
                else
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[(int)ChartOfAccountEnum.DebtorsUnknown], (documentSummary.GrandTotal));
                }
            }

        }


    }
}
