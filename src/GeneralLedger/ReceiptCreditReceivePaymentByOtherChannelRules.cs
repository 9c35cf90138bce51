/*
 * Debits a completed receipt paid through the OtherChanel method to the ledger account linked to
 * its chosen channel. Compile converts OtherChannelId to a long, loads that OtherChannels record
 * with its ChartOfAccount through the data handler, and debits Collected to that account's id.
 * When the record or its account is absent, chart key 159 is used instead. A positive
 * PaymentWithHeld adds a second debit to key 106.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class ReceiptCreditReceivePaymentByOtherChannelRules : IRuleEngine<Receipt, MongoDocument>
    {
        IBookOfAccountService<Receipt, MongoDocument> _bookService;
        /// <summary>
        /// Supplies the channel lookup; each Compile that passes both rules makes one Find call.
        /// </summary>
        IDataHandler<OtherChannels> _otherChannelHandler;
        private List<Rule> rules;

        public ReceiptCreditReceivePaymentByOtherChannelRules(IBookOfAccountService<Receipt, MongoDocument> bookService,
            IDataHandler<OtherChannels> otherChannelHandler)
        {
            _bookService = bookService;
            _otherChannelHandler = otherChannelHandler;
            rules = new List<Rule>
            {
                new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)Status.Complete).ToString()),
                new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)MethodPayment.OtherChanel).ToString()),
            };

        }

         public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {


            if (RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                var otherChannelId = System.Convert.ToInt64(document.Current.OtherChannelId);
                // The second lambda names ChartOfAccount so the related account can be read from
                // the result. A null result is handled below instead of being dereferenced.
                var otherChannel = _otherChannelHandler.Find(b => b.Id == otherChannelId,
                c => c.ChartOfAccount);
                long typeId;
                if (otherChannel != null)
                {
                    // Two cases fall back to key 159: a channel with no linked account here, and
                    // no channel found in the else branch.
                    typeId = otherChannel.ChartOfAccount != null ? otherChannel.ChartOfAccount.Id : _systemChartOfAccounts[159];
                }
                else
                {
                    typeId = _systemChartOfAccounts[159];
                }
                // typeId is settled before this point, so both branches debit Collected to the
                // same account.
                if (document.Current.PaymentWithHeld > 0)
                {
                    _bookService.AddDebit(document, typeId, document.Current.Collected.ToRounding());
                    _bookService.AddDebit(document, _systemChartOfAccounts[106], document.Current.PaymentWithHeld.ToRounding());
                }
                else
                {
                    _bookService.AddDebit(document, typeId, document.Current.Collected.ToRounding());
                }
            }

        }

    }

}
