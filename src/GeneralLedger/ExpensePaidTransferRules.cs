/*
 * Posts the payment-side ledger lines for an expense paid by bank transfer, once the document is
 * in Payment status, marked as a transfer payment and not deleted. Compile resolves the paying
 * bank account's chart-of-account id, or the WT111 system account, and credits it with the
 * collected amount. Withheld tax is split to its own account only when exactly one withholding
 * type applies. A non-zero charge is posted as a WT114 debit against the same bank account.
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
    public class ExpensePaidTransferRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        /// <summary>
        /// Status, payment method and deletion flag are checked together; the method must equal the
        /// integer of EnumMethodPayment.Transfer, written as a string.
        /// </summary>
        private List<Rule> rules;
        private IDataHandler<BankAccount> _bankAccountHandler;
        private IContactService _contactService;
        public ExpensePaidTransferRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService, IContactService contactService, IDataHandler<BankAccount> bankAccountHandler)
        {
            _bookService = bookService;
            _bankAccountHandler = bankAccountHandler;
            _contactService = contactService;
            rules = new List<Rule>()
           {
                new Rule("Current.Status", ExpressionType.Equal, $"{(int)ExpenseListStatus.Payment}"),
                new Rule("Current.MethodPayment.Value", ExpressionType.Equal, $"{(int)EnumMethodPayment.Transfer}"),
                new Rule("Current.IsDelete", ExpressionType.Equal, $"false")
           };
        }
        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // Nothing is posted unless every rule returns true for the document.
            if (RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // Convert.ToInt64 turns a null BankAccountId into 0; if no bank account is found,
                // or it has no account of its own, WT111 is credited, and the dictionary must then
                // hold that key or the indexer throws.
                var TransferBankId = Convert.ToInt64(document.Current.BankAccountId);
                var bankAccount = _bankAccountHandler.Find(b => b.Id == TransferBankId , c => c.ChartOfAccount);
                var chartOfAccountBankAccount = 0L;
                if (bankAccount != null)
                {
                    chartOfAccountBankAccount = bankAccount.ChartOfAccount != null ? bankAccount.ChartOfAccount.Id : _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT111];
                }
                else
                {
                    chartOfAccountBankAccount = _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT111];
                }

                // A positive PaymentWithHeld needs the contact, because GetWHTType decides from it
                // which withholding account applies.
                if (document.Current.PaymentWithHeld > 0)
                {
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    var typewht = document.GetWHTType(contact);
                    // Example with one type: PaymentWithHeld 30.00 goes to that type's account and
                    // Collected 970.00 to the bank account, so the credits total 1000.00.
                    if (typewht.Count() == 1)
                    {
                        ChartOfAccountId type = typewht.First();
                        _bookService.AddCredit(document, _systemChartOfAccounts[(int)type], document.Current.PaymentWithHeld.ToRounding(2));
                        _bookService.AddCredit(document, chartOfAccountBankAccount, document.Current.Collected.ToRounding(2));
                    }
                    else
                    {
                        // Flags the document and credits the bank account with both amounts at
                        // once, e.g. 970.00 plus 30.00 gives a single 1000.00 credit.
                        document.Current.RuleCompileStatus = RuleCompileStatus.มีค้างชำระ;
                        _bookService.AddCredit(document, chartOfAccountBankAccount, document.Current.Collected.ToRounding(2) + document.Current.PaymentWithHeld.ToRounding(2));
                    }
                }
                else
                {
                    _bookService.AddCredit(document, chartOfAccountBankAccount, document.Current.Collected.ToRounding(2));
                }                
                // Any non-null, non-zero charge, negative included, posts an equal unrounded debit
                // to WT114 and credit to the same bank account, e.g. Charge 25 gives 25 on each
                // side.
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT114], document.Current.Charge.Value);
                    _bookService.AddCredit(document, chartOfAccountBankAccount, document.Current.Charge.Value);
                }
            }
        }
    }
}
