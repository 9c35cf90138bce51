/*
 * Writes the ledger credits for a purchase that is Paid, has OtherChannel as its payment method
 * and is not deleted. The channel's own chart of account is credited with the collected amount,
 * and any withheld tax is credited to a system account chosen by the contact's group. A non-zero
 * charge is debited to system account 114 and credited to the channel's account. All postings go
 * through the shared book service.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// Rules for Purchase Paid Other Channel
    /// </summary>
    public class PurchasePaidOtherChannelRules : IRuleEngine<Purchase, MongoDocument>
    {
        private IBookOfAccountService<Purchase, MongoDocument> _bookService;
        private IDataHandler<OtherChannels> _otherChannelHandler;
        private IContactService _contactService;



        private List<Rule> rules;

        public PurchasePaidOtherChannelRules(IBookOfAccountService<Purchase, MongoDocument> bookService
                                        ,IDataHandler<OtherChannels> otherChannelHandler
                                        ,IContactService contactService)
        {
            _bookService = bookService;
            _otherChannelHandler = otherChannelHandler;
            _contactService = contactService;
            rules = new List<Rule>()
            {
                new Rule("Current.Status", ExpressionType.Equal, ((int)PaymentStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value", ExpressionType.Equal, ((int)PaymentMethod.OtherChannel).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
        }

        public void Compile(IDocumentModel<Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<Purchase, MongoDocument>>(rules).All(rule => rule(document)))
            {


                //Get OtherChannel ChartOfAccount
                var otherChannelId = Convert.ToInt64(document.Current.OtherChannelId);
                var otherChannel = _otherChannelHandler.Find(b => b.Id == otherChannelId, c => c.ChartOfAccount);
                // Falls back to system account 159 when the channel is not found or has no chart
                // of account; the dictionary indexer throws if key 159 is absent.
                var chartOfAccountId = otherChannel != null && otherChannel.ChartOfAccount != null ? otherChannel.ChartOfAccount.Id : _systemChartOfAccounts[159];

                // With withholding, e.g. Collected 1000 and PaymentWithHeld 30, this posts a 30
                // credit to 121 or 122 and a 1000 credit to the channel account; the else branch
                // posts only the 1000.
                if(document.Current.PaymentWithHeld > 0)
                {
                    var receipt = _contactService.GetContactById(document.Current.ContactId);

                    // A Customer (juristic) contact's withholding goes to 121 and any other
                    // group's to 122.
                    if (receipt.ContactGroup != ContactGroups.Customer)
                    {
                        _bookService.AddCredit(document, _systemChartOfAccounts[122], document.Current.PaymentWithHeld.ToRounding(2));
                    }
                    else
                    {
                        _bookService.AddCredit(document, _systemChartOfAccounts[121], document.Current.PaymentWithHeld.ToRounding(2));
                    }

                    // Both the withholding and the collected amount are rounded to two decimals
                    // before posting.
                    _bookService.AddCredit(document, chartOfAccountId, document.Current.Collected.ToRounding(2));
                }
                else
                {
                    _bookService.AddCredit(document, chartOfAccountId, document.Current.Collected.ToRounding(2));
                }


                // A null charge and a zero charge both post nothing; a charge of 15 debits 114 by
                // 15 and credits the channel account by 15, unrounded.
                if (document.Current.Charge != null)
                {
                    if (document.Current.Charge != 0m)
                    {

                        _bookService.AddDebit(document, _systemChartOfAccounts[114], (decimal)document.Current.Charge);
                        _bookService.AddCredit(document, chartOfAccountId, (decimal)document.Current.Charge);

                    }
                }
            }
        }
    }
}
