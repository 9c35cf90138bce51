/*
 * Posts the credit side of a purchase paid from petty cash, plus any fee, to the general ledger.
 * Compile runs only when all three constructor rules hold: paid status, the PetyNCash method and
 * not deleted. It resolves the petty cash fund's chart of account, falling back to system key 156.
 * It then credits withholding tax by contact group and credits Collected to the fund. For a
 * non-zero Charge it debits key 114 and credits the same fund.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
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
    public class PurchasePaidPettyCashRules : IRuleEngine<Data.Purchase, Data.Models.Mongo.MongoDocument>
    {
        private IDataHandler<PettyCash> _pettyCashHandler = null;
        private IBookOfAccountService<Data.Purchase, Data.Models.Mongo.MongoDocument> _bookService;
        private IContactService _contactService = null;
        List<Rule> rules;
        public PurchasePaidPettyCashRules(IBookOfAccountService<Data.Purchase, Data.Models.Mongo.MongoDocument> bookService, IDataHandler<PettyCash> pettyCashHandler, IContactService contactService)
        {
            _bookService = bookService;
            _pettyCashHandler = pettyCashHandler;
            _contactService = contactService;
            rules = new List<Rule>{
                new Rule("Current.Status",ExpressionType.Equal,((int)DocumentPurchaseStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value",ExpressionType.Equal,((int)DocumentMethodPayment.PetyNCash).ToString()),
                new Rule("Current.IsDelete",ExpressionType.Equal,"false")
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Purchase, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Purchase, Data.Models.Mongo.MongoDocument>>(rules).All((rule) => rule.Invoke(document)))
            {
                // A null PettyCashId converts to 0, and the lookup runs whether or not an id was
                // given.
                long pettyCashId = Convert.ToInt64(document.Current.PettyCashId);
                var PettyCash = this._pettyCashHandler.Find(b => b.Id == pettyCashId, b => b.ChartOfAccount);
                // Unlike the cheque and card rules, key 156 is read only when the fund or its
                // account is missing, because the right side of ?? is evaluated only then.
                var CoaId = (PettyCash?.ChartOfAccount?.Id) ?? _systemChartOfAccounts[156];
                // Tax is credited only for a positive withheld amount, to 121 for juristic
                // suppliers and 122 for personal and any other group.
                if (document.Current.PaymentWithHeld > 0)
                {
                    // Fetched only when tax was withheld; the contact group decides between keys
                    // 121 and 122.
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
                    // เงิน
                    _bookService.AddCredit(document, CoaId, document.Current.Collected.ToRounding(2));
                }
                else
                {
                    // เงิน
                    _bookService.AddCredit(document, CoaId, document.Current.Collected.ToRounding(2));
                }

                // ค่าธรรมเนียม
                if (document.Current.Charge != null && document.Current.Charge != 0)
                {
                    // The fee comes out of the same fund account as the payment. Example: Charge 5
                    // debits key 114 with 5 and credits the fund with 5. Charge is posted
                    // unrounded.
                    _bookService.AddDebit(document, _systemChartOfAccounts[114], document.Current.Charge.Value);
                    _bookService.AddCredit(document, CoaId, document.Current.Charge.Value);
                }
            }
        }
    }
}
