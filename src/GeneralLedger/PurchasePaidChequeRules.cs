/*
 * Posts the credit side of a purchase paid by cheque, plus any fee, to the general ledger. Compile
 * acts only when all constructor rules hold: paid status, cheque method and not deleted. It picks
 * the cheque's own chart of account, falling back to system key 125. It credits withholding tax by
 * the supplier's contact group and credits the collected amount to the cheque account. For a
 * non-zero Charge it then posts a matching debit and credit against the document's bank account.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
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
    public class PurchasePaidChequeRules : IRuleEngine<Data.Purchase, MongoDocument>
    {
        private IDataHandler<BankAccount> _bankAccountHandler = null;
        private IBookOfAccountService<Data.Purchase, MongoDocument> _bookService;
        private IContactService _contactService = null;
        List<Rule> rules;
        IDataHandler<Cheque> _dataHandlerCheque = null;
        public PurchasePaidChequeRules(IBookOfAccountService<Data.Purchase, MongoDocument> bookService, IDataHandler<Data.BankAccount> bankAccountHandler, IContactService contactService, IDataHandler<Cheque> dataHandlerCheque)
        {
            _bookService = bookService;
            _bankAccountHandler = bankAccountHandler;
            _contactService = contactService;
            _dataHandlerCheque = dataHandlerCheque;
            rules = new List<Rule>{
                new Rule("Current.Status",ExpressionType.Equal, ((int)DocumentPurchaseStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value",ExpressionType.Equal, ((int)DocumentMethodPayment.Cheque).ToString()),
                new Rule("Current.IsDelete",ExpressionType.Equal,"false"),
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Purchase, MongoDocument>>(rules).All((rule) => rule.Invoke(document)))
            {
                // Key 125 is read before the cheque lookup, so it must be in the dictionary even
                // when the cheque has its own account; a missing key throws KeyNotFoundException.
                long ChequeCoaId = _systemChartOfAccounts[125];
                if (document.Current.ChequeId.HasValue)
                {
                    var chequeId = document.Current.ChequeId.Value;
                    // Find also receives the ChartOfAccount navigation. If no cheque comes back,
                    // or it has no account, the null-conditional chain falls back to key 125.
                    var _cheque = _dataHandlerCheque.Find(b => b.Id == chequeId, c => c.ChartOfAccount);
                    ChequeCoaId = (_cheque?.ChartOfAccount?.Id) ?? _systemChartOfAccounts[125];
                }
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
                    // เช็ค
                    _bookService.AddCredit(document, ChequeCoaId, document.Current.Collected.ToRounding(2));
                }
                else
                {
                    // เช็ค
                    _bookService.AddCredit(document, ChequeCoaId, document.Current.Collected.ToRounding(2));
                }

                // ค่าธรรมเนียม
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    // The fee is charged to the document's bank account, not the cheque's. A null
                    // BankAccountId becomes 0 under Convert.ToInt64, and an account that is not
                    // found or has no chart of account falls back to key 111.
                    long TransferBankId = Convert.ToInt64(document.Current.BankAccountId);
                    var TransferBank = this._bankAccountHandler.Find(b => b.Id == TransferBankId, b => b.ChartOfAccount);
                    long CoaId = TransferBank?.ChartOfAccount?.Id ?? _systemChartOfAccounts[111];
                    // Example: Charge 20 debits key 114 with 20 and credits the bank account with
                    // 20. Unlike the other amounts, Charge is posted without ToRounding, and any
                    // non-zero value is posted, negative ones included.
                    _bookService.AddDebit(document, _systemChartOfAccounts[114], document.Current.Charge.Value);
                    _bookService.AddCredit(document, CoaId, document.Current.Charge.Value);
                }
            }
        }
    }
}
