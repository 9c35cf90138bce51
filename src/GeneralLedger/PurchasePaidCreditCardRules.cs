/*
 * Posts the credit side of a purchase paid by credit card to the general ledger. Compile acts only
 * when every constructor rule holds: paid status, credit-card method and not deleted. It picks the
 * card's own chart of account, falling back to system key 124. It credits any withholding tax to
 * key 121 or 122 by the supplier's contact group and credits Collected to the card account. No fee
 * lines are posted for this method.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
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
    public class PurchasePaidCreditCardRules : IRuleEngine<Data.Purchase, MongoDocument>
    {
        private IBookOfAccountService<Data.Purchase, MongoDocument> _bookService;
        private IContactService _contactService = null;
        List<Rule> rules;
        int rowAffected;
        IDataHandler<CreditCard> _dataHandlerCreditCard = null;
        public PurchasePaidCreditCardRules(IBookOfAccountService<Data.Purchase, MongoDocument> bookService, IContactService contactService, IDataHandler<CreditCard> dataHandlerCreditCard)
        {
            _bookService = bookService;
            _contactService = contactService;
            _dataHandlerCreditCard = dataHandlerCreditCard;
            rules = new List<Rule>{
                new Rule("Current.Status",ExpressionType.Equal, ((int)DocumentPurchaseStatus.Paid).ToString()),
                new Rule("Current.MethodPayment.Value",ExpressionType.Equal, ((int)DocumentMethodPayment.CreditCard).ToString()),
                new Rule("Current.IsDelete",ExpressionType.Equal,"false"),
            };
        }

        public void Compile(Data.Models.DocumentModels.IDocumentModel<Data.Purchase, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Data.Purchase, MongoDocument>>(rules).All((rule) => rule.Invoke(document)))
            {
                // Key 124 is read up front, so it must be present even when the document names a
                // card with its own account.
                long CreditCardCoaId = _systemChartOfAccounts[124];
                if (document.Current.CreditCardId.HasValue)
                {
                    var creditCardId = document.Current.CreditCardId.Value;
                    // A card that is not found, or one whose ChartOfAccount is null, leaves the
                    // key 124 fallback in place.
                    var _creditCard = _dataHandlerCreditCard.Find(b => b.Id == creditCardId, c => c.ChartOfAccount);
                    CreditCardCoaId = _creditCard?.ChartOfAccount?.Id ?? _systemChartOfAccounts[124];
                }

                // Tax is credited only for a positive withheld amount, to 121 for juristic
                // suppliers and 122 for personal and any other group; the card is credited with
                // Collected.
                if (document.Current.PaymentWithHeld > 0)
                {
                    // Fetched only for a positive withheld amount; with nothing withheld the
                    // contact is never read.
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
                    _bookService.AddCredit(document, CreditCardCoaId, document.Current.Collected.ToRounding(2));
                }
                else
                {
                    // เงิน
                    _bookService.AddCredit(document, CreditCardCoaId, document.Current.Collected.ToRounding(2));
                }
            }
        }
    }
}
