/*
 * Posts the payment-side ledger lines for an expense paid by credit card, once the document is in
 * Payment status, marked as a credit payment and not deleted. Compile credits the card's own
 * chart-of-account id, or the WT124 system account, with the collected amount. It splits off
 * withheld tax only when the contact yields exactly one withholding type. No charge is posted for
 * this payment method.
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
    public class ExpensePaidCreditCardRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        /// <summary>
        /// All three conditions must match for Compile to post; the payment-method value is
        /// compared as the integer of EnumMethodPayment.Credit written as a string.
        /// </summary>
        private List<Rule> rules;
        private IDataHandler<CreditCard> _dataHandlerCreditCard;
        private IContactService _contactService;
        public ExpensePaidCreditCardRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService, IContactService contactService, IDataHandler<CreditCard> dataHandlerCreditCard)
        {
            _bookService = bookService;
            _contactService = contactService;
            _dataHandlerCreditCard = dataHandlerCreditCard;
            rules = new List<Rule>()
           {
                new Rule("Current.Status", ExpressionType.Equal, $"{(int)ExpenseListStatus.Payment}"),
                new Rule("Current.MethodPayment.Value", ExpressionType.Equal, $"{(int)EnumMethodPayment.Credit}"),
                new Rule("Current.IsDelete", ExpressionType.Equal, $"false")
           };
        }
        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // If the document fails any rule, the method returns without posting or changing the
            // document.
            if (RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // WT124 is the fallback whenever CreditCardId is empty, the card is not found, or
                // the card has no account of its own; the key must exist in the dictionary or the
                // indexer throws.
                var chartOfAccountCredit = _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT124];
                if (document.Current.CreditCardId.HasValue)
                {
                    var creditCardId = document.Current.CreditCardId.Value;
                    var creditCard = _dataHandlerCreditCard.Find(b => b.Id == creditCardId, c => c.ChartOfAccount);
                    if (creditCard  != null)
                    {
                        chartOfAccountCredit = creditCard.ChartOfAccount != null ? creditCard.ChartOfAccount.Id : _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT124];
                    }
                    else
                    {
                        chartOfAccountCredit = _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT124];
                    }                   
                }
                // When PaymentWithHeld is zero or less, only Collected is credited; e.g. Collected
                // 500.00 with nothing withheld gives one 500.00 credit to the card account.
                if (document.Current.PaymentWithHeld > 0)
                {
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    var typewht = document.GetWHTType(contact);
                    // Exactly one type lets the withheld amount go to its own account, e.g. 20.00
                    // to that type's account and Collected to the card account.
                    if (typewht.Count() == 1)
                    {
                        ChartOfAccountId type = typewht.First();
                        _bookService.AddCredit(document, _systemChartOfAccounts[(int)type], document.Current.PaymentWithHeld.ToRounding(2));
                        _bookService.AddCredit(document, chartOfAccountCredit, document.Current.Collected.ToRounding(2));
                    }
                    else
                    {
                        // With no single withholding type, the document is flagged and the card
                        // account takes both amounts in one credit, e.g. 480.00 plus 20.00 gives
                        // 500.00.
                        document.Current.RuleCompileStatus = RuleCompileStatus.มีค้างชำระ;
                        _bookService.AddCredit(document, chartOfAccountCredit, document.Current.Collected.ToRounding(2) + document.Current.PaymentWithHeld.ToRounding(2));
                    }
                }
                else
                {
                    _bookService.AddCredit(document, chartOfAccountCredit, document.Current.Collected.ToRounding(2));
                }
            }
        }
    }
}
