/*
 * Posts the payment-side ledger lines for an expense paid by cheque. Compile runs only when the
 * document is in Payment status, is marked as a cheque payment and is not deleted. It credits the
 * cheque's own chart-of-account id, or the WT125 system account, with the collected amount.
 * Withheld tax is split out when exactly one withholding type applies, and a non-zero charge is
 * posted as a WT114 debit against the document's bank account.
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
    public class ExpensePaidChequeRules : IRuleEngine<ExpenseList, MongoDocument>
    {
        private IBookOfAccountService<ExpenseList, MongoDocument> _bookService;
        /// <summary>
        /// Conditions that must all hold on the document model; each names a property path, an
        /// equality test and the expected value as a string, so enum values are matched through
        /// their integer form.
        /// </summary>
        private List<Rule> rules;
        private IDataHandler<BankAccount> _bankAccountHandler;
        private IDataHandler<Cheque> _dataHandlerCheque;
        private IContactService _contactService;
        public ExpensePaidChequeRules(IBookOfAccountService<ExpenseList, MongoDocument> bookService, IContactService contactService,
                                        IDataHandler<BankAccount> bankAccountHandler, IDataHandler<Cheque> dataHandlerCheque)
        {
            _bookService = bookService;
            _bankAccountHandler = bankAccountHandler;
            _contactService = contactService;
            _dataHandlerCheque = dataHandlerCheque;
            rules = new List<Rule>()
           {
                new Rule("Current.Status", ExpressionType.Equal, $"{(int)ExpenseListStatus.Payment}"),
                new Rule("Current.MethodPayment.Value", ExpressionType.Equal, $"{(int)EnumMethodPayment.Cheque}"),
                new Rule("Current.IsDelete", ExpressionType.Equal, $"false")
           };
        }
        public void Compile(IDocumentModel<ExpenseList, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // Every compiled rule must return true; if any fails, nothing is posted and the
            // document is left untouched.
            if (RuleEngine.CompileRule<IDocumentModel<ExpenseList, MongoDocument>>(rules).All(rule => rule(document)))
            {
                // The WT125 key is read before any cheque lookup, so the dictionary must hold it
                // even when the cheque has its own account; a missing key throws
                // KeyNotFoundException.
                var chartOfAccountCheque = _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT125];
                if (document.Current.ChequeId != null)
                {
                    var chequeId = document.Current.ChequeId.Value;
                    var cheque = _dataHandlerCheque.Find(b => b.Id == chequeId, c => c.ChartOfAccount);
                    if (cheque != null)
                    {
                        chartOfAccountCheque = cheque.ChartOfAccount != null ? cheque.ChartOfAccount.Id : _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT125];
                    }
                    else
                    {
                        chartOfAccountCheque = _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT125];
                    }
                }
                // Example: Collected 1070.00 and PaymentWithHeld 30.00 with one withholding type
                // credit 30.00 to that type's account and 1070.00 to the cheque account; with zero
                // or several types, a single 1100.00 credit goes to the cheque account.
                if (document.Current.PaymentWithHeld > 0)
                {
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    var typewht = document.GetWHTType(contact);
                    if (typewht.Count() == 1)
                    {
                        ChartOfAccountId type = typewht.First();
                        _bookService.AddCredit(document, _systemChartOfAccounts[(int)type], document.Current.PaymentWithHeld.ToRounding(2));
                        _bookService.AddCredit(document, chartOfAccountCheque, document.Current.Collected.ToRounding(2));
                    }
                    else
                    {
                        // Marks the document because the withheld part could not be tied to one
                        // withholding account and is folded into the cheque credit below.
                        document.Current.RuleCompileStatus = RuleCompileStatus.มีค้างชำระ;
                        _bookService.AddCredit(document, chartOfAccountCheque, document.Current.Collected.ToRounding(2) + document.Current.PaymentWithHeld.ToRounding(2));
                    }
                }
                else
                {
                    _bookService.AddCredit(document, chartOfAccountCheque, document.Current.Collected.ToRounding(2));
                }

                // A null or zero Charge posts nothing; any other value, negative included, posts
                // an equal unrounded debit and credit, so Charge 15 debits WT114 by 15 and credits
                // the bank account by 15.
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    // The charge is credited to the account behind BankAccountId, not the cheque
                    // account; Convert.ToInt64 turns a null id into 0, and WT111 is used when no
                    // bank account or its account is found.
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
                    _bookService.AddDebit(document, _systemChartOfAccounts[(int)EnumWellknownСhartOfAccount.WT114], document.Current.Charge.Value);
                    _bookService.AddCredit(document, chartOfAccountBankAccount, document.Current.Charge.Value);
                }
            }
        }
    }
}
