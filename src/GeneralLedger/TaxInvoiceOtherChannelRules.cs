/*
 * Debits the account tied to the payment channel of a published invoice paid through another
 * channel. The rules match those of the credit-card class except that the payment method must be
 * OtherChannel. On a match, Compile looks up the channel by id through the injected data handler,
 * including its ChartOfAccount. It falls back to a system account when no channel, or no linked
 * account, is found. The same type, date and debit pattern as the credit-card rule is then applied
 * to the shared book service.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class TaxInvoiceOtherChannelRules : IRuleEngine<Invoice, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<Invoice, Data.Models.Mongo.MongoDocument> _bookService;
        private IDataHandler<OtherChannels> _otherChannelHandler;
        private List<Rule> rules;
        public TaxInvoiceOtherChannelRules(IBookOfAccountService<Invoice, Data.Models.Mongo.MongoDocument> bookService, IDataHandler<OtherChannels> otherChannelHandler)
        {
            _otherChannelHandler = otherChannelHandler;
            _bookService = bookService;
            rules = new List<Rule>(){
                new Rule("CurrentJson.CreditType",ExpressionType.NotEqual ,((int)CreditTypes.Cash).ToString()),
                new Rule("CurrentJson.CreditType",ExpressionType.NotEqual ,((int)CreditTypes.BankTransferSME).ToString()),
                new Rule("Current.Status",ExpressionType.Equal ,((int)InvoiceStatus.Published).ToString()),
                new Rule("Current.MethodPayment.Value",ExpressionType.Equal ,((int)PaymentMethod.OtherChannel).ToString()),
                new Rule("Current.IsDelete",ExpressionType.Equal ,"false")
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Invoice, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, Logic.Models.DocumentSummary documentSummary, int previouseStatus)
        {
            var matched = RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Invoice, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule(document));
            if (matched)
            {
                // The stored channel id is converted to a long before the lookup, so the filter
                // compares numeric ids.
                var channelId = Convert.ToInt64(document.Current.OtherChannelId);
                var el = _otherChannelHandler.Find(b => b.Id == channelId, c => c.ChartOfAccount);

                // A channel with a linked ChartOfAccount uses that account's Id. A channel without
                // one, or no channel at all, uses the system account keyed by
                // SystemAccountEnum.รายรับอื่น.
                long chartAccountId = el != null ? (el.ChartOfAccount != null ? el.ChartOfAccount.Id : _systemChartOfAccounts[(int)SystemAccountEnum.รายรับอื่น]) : _systemChartOfAccounts[(int)SystemAccountEnum.รายรับอื่น];
                _bookService.GLdocumentType = DocumentTypes.TaxInvoice;
                // DatePayment is read through .Value, so an unset payment date throws once the
                // rules match.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                // The debit is the collected amount rounded to two places, posted to whichever
                // account was chosen above.
                _bookService.AddDebit(document, chartAccountId, document.Current.Collected.ToRounding(2));
            }
        }
    }
}
