/*
 * Books the opening debit for a cash invoice compiled in Create status and not deleted. The
 * caller's previous status is added as a second equality on Current.Status. Because of that, the
 * rule fires only when the current status is Create and the previous status passed in equals
 * Create's integer value. When updating an invoice whose posted entries already include Cash on
 * Hand, it debits Cash on Hand with the summary grand total; otherwise it debits DebtorsUnknown.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class CashInvoiceDebitCashOnHand : IRuleEngine<Data.Models.CashInvoice, Data.Models.Mongo.MongoDocument>
    {

        /// <summary>
        /// The fixed conditions are shared across calls and must not be modified by Compile.
        /// </summary>
        private List<Rule> _rules = null;
        private IBookOfAccountService<Data.Models.CashInvoice, MongoDocument> _bookService = null;

        public CashInvoiceDebitCashOnHand(IBookOfAccountService<Data.Models.CashInvoice, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule>()
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)CashInvoiceStatus.Create).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"),
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Models.CashInvoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            // Working on a copy keeps the per-call status condition out of _rules. Appending to
            // _rules directly would add one more condition on every call, so later calls would
            // have to match every earlier previous status at once.
            var rules = new List<Rule>(_rules);
            // Both conditions test Current.Status. For example, previous status Paid means Status
            // would have to equal both Create and Paid, so nothing is posted.
            rules.Add(new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)previouseStatus).ToString()));
            if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Models.CashInvoice, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.CashSales;
                _bookService.DocumentDate = document.Current.PublishedOn;
                // The Cash on Hand lookup happens only in Update mode. In Create mode the
                // DebtorsUnknown branch is always taken.
                if (mode == CreateUpdateMode.Update && _bookService.IsContainCashOnHand(document.Current.Id, DocumentTypes.CashInvoice, _systemChartOfAccounts[Convert.ToInt32(ChartOfAccountEnum.CashOnHand)]))
                {
                    _bookService.AddDebit(
                        document,
                        _systemChartOfAccounts[Convert.ToInt32(ChartOfAccountEnum.CashOnHand)],
                        documentSummary.GrandTotal);
                }
                else
                {
                    // The amount comes from documentSummary.GrandTotal, unlike the payment rules,
                    // which use the invoice's Collected value.
                    _bookService.AddDebit(
                        document,
                        _systemChartOfAccounts[(int)ChartOfAccountEnum.DebtorsUnknown],
                        documentSummary.GrandTotal);
                }
            }
        }
    }
}
