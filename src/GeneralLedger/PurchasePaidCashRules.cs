/*
 * Posts the credit side of a purchase paid in cash to the general ledger through the
 * book-of-account service. Compile does nothing unless the document passes all three constructor
 * rules: paid status, cash method and not deleted. It then credits any withholding tax to a system
 * account chosen by the supplier's contact group, and credits the collected amount to the system
 * account under key 100.
 */
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dallanix.Logic;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.GeneralLedger
{
    public class PurchasePaidCashRules : IRuleEngine<Data.Purchase, MongoDocument>
    {
        private IBookOfAccountService<Data.Purchase, MongoDocument> _bookService;
        private IContactService _contactService = null;
        List<Rule> rules;
        int rowAffected;
        public PurchasePaidCashRules(IBookOfAccountService<Data.Purchase, MongoDocument> bookService, IContactService contactService)
        {
            _bookService = bookService;
            _contactService = contactService;
            rules = new List<Rule>{
                new Rule("Current.Status",ExpressionType.Equal,((int)DocumentPurchaseStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value",ExpressionType.Equal,((int)DocumentMethodPayment.Cash).ToString()),
                new Rule("Current.IsDelete",ExpressionType.Equal,"false"),
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The rules are compiled again on every call. All stops at the first rule that returns
            // false, so an unpaid or deleted document posts nothing.
            if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Purchase, MongoDocument>>(rules).All((rule) => rule.Invoke(document)))
            {
                if (document.Current.PaymentWithHeld > 0)
                {
                    // The contact is looked up only when tax was withheld. A zero or negative
                    // PaymentWithHeld skips the lookup and credits only Collected.
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    // ภาษีหัก ณ ที่จ่าย
                    if (contact.ContactGroup != (ContactGroups.Juristic))
                    {
                        // Juristic suppliers go to system account 121; personal ones and any
                        // other group to 122.
                        _bookService.AddCredit(document, _systemChartOfAccounts[122], document.Current.PaymentWithHeld.ToRounding(2));
                    }
                    else
                    {
                        // Example: Collected 970 and PaymentWithHeld 30 for a juristic supplier
                        // credit key 121 with 30 and key 100 with 970.
                        _bookService.AddCredit(document, _systemChartOfAccounts[121], document.Current.PaymentWithHeld.ToRounding(2));
                    }
                    // เงิน
                    _bookService.AddCredit(document, _systemChartOfAccounts[100], document.Current.Collected.ToRounding(2));
                }
                else
                {
                    // เงิน
                    _bookService.AddCredit(document, _systemChartOfAccounts[100], document.Current.Collected.ToRounding(2));
                }
            }
        }
    }
}
