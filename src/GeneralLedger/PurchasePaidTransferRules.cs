/*
 * Posts the credit side of a paid purchase settled by bank transfer to the general ledger. The
 * rules do not match one method. They accept any paid, non-deleted document whose payment method
 * is none of credit card, cash, cheque, petty cash or other, so any payment method value not
 * excluded ends up here. Compile resolves the bank account's chart of account, falling back to
 * system key 111. It credits withholding tax by contact group and credits Collected to the bank.
 * Any non-zero Charge is posted as a debit to key 114 and a credit to the bank.
 */
using Dallanix.Data;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dallanix.Logic;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.GeneralLedger
{
    public class PurchasePaidTransferRules : IRuleEngine<Data.Purchase, Data.Models.Mongo.MongoDocument>
    {
        private IDataHandler<Data.BankAccount> _bankAccountHandler = null;
        private IBookOfAccountService<Data.Purchase, Data.Models.Mongo.MongoDocument> _bookService;
        private IContactService _contactService = null;
        List<Rule> rules;

        public PurchasePaidTransferRules(IBookOfAccountService<Data.Purchase, Data.Models.Mongo.MongoDocument> bookService, IDataHandler<Data.BankAccount> bankAccountHandler, IContactService contactService)
        {
            _bookService = bookService;
            _bankAccountHandler = bankAccountHandler;
            _contactService = contactService;
            // The five NotEqual rules on the same path act together as an exclusion list. A
            // payment method value not named among them is matched by these rules, alongside
            // whichever rule class handles it elsewhere.
            rules = new List<Rule>{
                new Rule("Current.Status",ExpressionType.Equal,((int)DocumentPurchaseStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value",ExpressionType.NotEqual,((int)DocumentMethodPayment.CreditCard).ToString()),
                new Rule("Current.MethodPayment.Value",ExpressionType.NotEqual,((int)DocumentMethodPayment.Cash).ToString()),
                new Rule("Current.MethodPayment.Value",ExpressionType.NotEqual,((int)DocumentMethodPayment.Cheque).ToString()),
                new Rule("Current.MethodPayment.Value",ExpressionType.NotEqual,((int)DocumentMethodPayment.PetyNCash).ToString()),
                new Rule("Current.MethodPayment.Value",ExpressionType.NotEqual,((int)DocumentMethodPayment.Other).ToString()),
                new Rule("Current.IsDelete",ExpressionType.Equal,"false"),
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Purchase, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Purchase, Data.Models.Mongo.MongoDocument>>(rules).All((rule) => rule.Invoke(document)))
            {
                // A null BankAccountId converts to 0. The account found here is reused for both
                // the payment credit and the fee credit.
                long TransferBankId = Convert.ToInt64(document.Current.BankAccountId);
                var TransferBank = this._bankAccountHandler.Find(b => b.Id == TransferBankId, b => b.ChartOfAccount);
                // Key 111 is read only when the bank or its chart of account is missing.
                var CoaId = (TransferBank?.ChartOfAccount?.Id) ?? _systemChartOfAccounts[111];
                // Tax is credited only for a positive withheld amount, to 121 for juristic
                // suppliers and 122 for personal and any other group.
                if (document.Current.PaymentWithHeld > 0)
                {
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    // ภาษีหัก ณ ที่จ่าย
                    if (contact.ContactGroup != (ContactGroups.Juristic))
                    {
                        _bookService.AddCredit(document, _systemChartOfAccounts[122], document.Current.PaymentWithHeld.ToRounding(2));
                    }
                    else
                    {
                        _bookService.AddCredit(document, _systemChartOfAccounts[121], document.Current.PaymentWithHeld.ToRounding(2));
                    }
                    // ธนาคาร
                    _bookService.AddCredit(document, CoaId, document.Current.Collected.ToRounding(2));
                }
                else
                {
                    // ธนาคาร
                    _bookService.AddCredit(document, CoaId, document.Current.Collected.ToRounding(2));
                }
                // ค่าธรรมเนียม
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    // Example: Collected 4,850, PaymentWithHeld 150 to a juristic supplier and
                    // Charge 25 give credits of 150 to key 121 and 4,850 and 25 to the bank, and a
                    // debit of 25 to key 114.
                    _bookService.AddDebit(document, _systemChartOfAccounts[114], document.Current.Charge.Value);
                    _bookService.AddCredit(document, CoaId, document.Current.Charge.Value);
                }
            }
        }
    }
}
