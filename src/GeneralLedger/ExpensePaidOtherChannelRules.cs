/*
 * Posts the payment side of a paid expense settled through an other channel rather than a bank. It
 * acts when the expense is paid, uses the other-channel payment method and is not deleted. Compile
 * resolves the ledger account of the chosen channel and credits it with the collected amount. It
 * splits withholding tax off to a tax account when the contact yields exactly one tax type, and
 * books any channel charge as a fee against the same account.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class ExpensePaidOtherChannelRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        private List<Rule> rules;
        private IDataHandler<OtherChannels> _otherChannelHandler;
        private IContactService _contactService;
        public ExpensePaidOtherChannelRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService, IContactService contactService, IDataHandler<OtherChannels> otherChannelHandler)
        {
            _bookService = bookService;
            _otherChannelHandler = otherChannelHandler;
            _contactService = contactService;
            rules = new List<Rule>
            {
                new Rule("Current.Status", ExpressionType.Equal, ((int)ExpenseStatus.PAID).ToString() ),
                new Rule("Current.MethodPayment.Value", ExpressionType.Equal, ((int)MethodPaymentEnum.OTHERCHANNEL).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
        }
        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            //check rule
            if (RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                var otherChannelId = Convert.ToInt64(document.Current.OtherChannelId);
                var bl = _otherChannelHandler.Find(b => b.Id == otherChannelId, c => c.ChartOfAccount);
                long chrtOFAccId;
                // If no channel is found for this id, or the channel has no linked chart of
                // account, the system OtherChannelIncome account is used instead.
                if (bl != null)
                {
                    chrtOFAccId = bl.ChartOfAccount != null ? bl.ChartOfAccount.Id : _systemChartOfAccounts[(int)SystemChartOfAccounts.OtherChannelIncome];
                }
                else
                {
                    chrtOFAccId = _systemChartOfAccounts[(int)SystemChartOfAccounts.OtherChannelIncome];
                }
                // Example: PaymentWithHeld 30 and Collected 970 with one tax type credits 30 to
                // that tax account and 970 to the channel. With zero or several types, the
                // document is marked NOCONTACT_TYPE and the channel takes the full 1000.
                if (document.Current.PaymentWithHeld > 0)
                {
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    // The returned type ids are used directly as keys into the system chart of
                    // accounts map, so each must be present there.
                    var whtType = document.GetWHTType(contact);

                    if (whtType.Count() == 1)
                    {
                        var id = whtType.First();

                        //credit นำส่งภาษี ณ ที่จ่าย
                        _bookService.AddCredit(document, _systemChartOfAccounts[(int)id], document.Current.PaymentWithHeld.ToRounding(2));

                        //ช่องทางการชำระเงินอีก Func
                        _bookService.AddCredit(document, chrtOFAccId, document.Current.Collected.ToRounding(2));
                    }
                    else
                    {
                        document.Current.RuleCompileStatus = RuleCompileStatus.NOCONTACT_TYPE;
                        _bookService.AddCredit(document, chrtOFAccId, document.Current.Collected.ToRounding(2) + document.Current.PaymentWithHeld.ToRounding(2));
                    }
                }
                else
                {
                    //ช่องทางการชำระเงินอีก Func
                    _bookService.AddCredit(document, chrtOFAccId, document.Current.Collected.ToRounding(2));
                }
                // A null or zero Charge posts nothing. Otherwise the fee is debited and the same
                // unrounded amount is credited to the channel account, so the pair balances.
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[(int)SystemChartOfAccounts.FeeOnOtherChannel], document.Current.Charge.Value);
                    _bookService.AddCredit(document, chrtOFAccId, document.Current.Charge.Value);
                }
            }
        }
    }
}
