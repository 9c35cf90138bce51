/*
 * Posts the debit side of a collection paid through another channel. The fixed rules require
 * status COLLECTED, payment method OTHER_CHANNEL, and a document that is not deleted. When they
 * hold, the invoice's OtherChannelId is converted to a number and the matching channel record is
 * looked up along with its ChartOfAccount. The collected amount is debited to that chart account,
 * or to key 159 of the system chart map when no account is found.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using static Dallanix.Logic.Extensions.GeneralLedgerExtensions;

namespace Dallanix.Logic.GeneralLedger
{

    public class CashInvoiceOtherChannelRules : IRuleEngine<CashInvoice, MongoDocument>
    {
        IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        IDataHandler<OtherChannels> _otherChannelHandler;
        List<Rule> rules;
        public CashInvoiceOtherChannelRules(IBookOfAccountService<CashInvoice, MongoDocument> bookService, IDataHandler<OtherChannels> otherChannelHandler)
        {
            _bookService = bookService;
            _otherChannelHandler = otherChannelHandler;
            rules = new List<Rule>{
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int) DocumentStatus.COLLECTED).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)MethodPaymentEnum.OTHER_CHANNEL).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
            };
        }
        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule(document)))
            {
                var otherChannelId = Convert.ToInt64(document.Current.OtherChannelId);
                // Find is given the ChartOfAccount selector as well as the Id filter.
                var otherChannel = _otherChannelHandler.Find(b => b.Id == otherChannelId, (c => c.ChartOfAccount));
                // Both a missing channel and a channel with no ChartOfAccount fall back to
                // _systemChartOfAccounts[159].
                var chartOfAccountId = otherChannel != null ? (otherChannel.ChartOfAccount != null ? otherChannel.ChartOfAccount.Id : _systemChartOfAccounts[159]) : _systemChartOfAccounts[159];
                _bookService.GLdocumentType = DocumentTypes.Collection;
                // The document type and date are set on the book service before AddDebit.
                // DatePayment must have a value, or reading Value throws.
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.AddDebit(document, chartOfAccountId, document.Current.Collected.ToRounding(2));
            }
        }
    }
}
