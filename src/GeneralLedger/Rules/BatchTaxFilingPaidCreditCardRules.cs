/*
 * Books the ledger credit for a batch tax filing paid by credit card. Compile runs the rule list,
 * then takes the account to credit from the filing's credit card, falling back to the system entry
 * keyed 124. It sets the date, document type and VAT flag on the shared book service and credits
 * the collected amount. Unlike the cheque, petty cash and transfer variants, it books no charge
 * lines.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BatchTaxFilingPaidCreditCardRules : IRuleEngine<BatchTaxFiling, MongoDocument>
    {
        private IBookOfAccountService<BatchTaxFiling, MongoDocument> _bookService;
        private List<Rule> rules;

        private IDataHandler<CreditCard> _creditCardHandler;
        private IContactService _contactService;

        public BatchTaxFilingPaidCreditCardRules(IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService
            , IDataHandler<CreditCard> creditCardHandler
            , IContactService contactService)
        {
            _bookService = bookService;
            _contactService = contactService;
            _creditCardHandler = creditCardHandler;
            // All three must hold: Paid status, Value above zero and CreditCard as payment method,
            // with the enum values compared as integer strings.
            rules = new List<Rule> {
                                        new Rule("Current.Status",ExpressionType.Equal,((int)BatchTaxFilingStatus.Paid).ToString()),
                                        new Rule("Current.Value",ExpressionType.GreaterThan,"0"),
                                        new Rule("Current.MethodPayment.Value",ExpressionType.Equal,((int)BillPaymentMethods.CreditCard).ToString())
                                    };
        }

        public void Compile(IDocumentModel<BatchTaxFiling, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var allow = RuleEngine.CompileRule<IDocumentModel<BatchTaxFiling, MongoDocument>>(rules).All(rule => rule(document));

            if (allow)
            {
                // Starts at the system entry keyed 124, so that key must exist in the dictionary
                // even when the card has its own account.
                var chequeCOA = _systemChartOfAccounts[124];
                // Only a set CreditCardId triggers a lookup. A card that is not found, or has no
                // ChartOfAccount, keeps the 124 fallback.
                if (document.Current.CreditCardId.HasValue)
                {
                    var creditCardId = document.Current.CreditCardId.Value;
                    var creditCard = _creditCardHandler.Find(b => b.Id == creditCardId, c => c.ChartOfAccount);
                    if (creditCard != null)
                    {
                        chequeCOA = creditCard.ChartOfAccount != null ? creditCard.ChartOfAccount.Id : _systemChartOfAccounts[124];
                    }
                    else
                    {
                        chequeCOA = _systemChartOfAccounts[124];
                    }
                }

                // These three properties are set on the shared book service before AddCredit is
                // called on the same instance.
                _bookService.IsPurchaseVATExtra = true;
                _bookService.DocumentDate = document.Current.DatePayment.Value;
                _bookService.GLdocumentType = DocumentTypes.GL;

                // Collected is credited, rounded to two places.
                _bookService.AddCredit(document, chequeCOA, document.Current.Collected.ToRounding(2));
            }
        }
    }
}
