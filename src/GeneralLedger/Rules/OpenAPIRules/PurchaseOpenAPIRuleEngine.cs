/*
 * Books a purchase that comes in through the Open API. The compiler service attaches one rule
 * engine. Its Compile picks the journal type and payment accounts from whether a payment method is
 * set, and builds Thai and English descriptions for that journal type. It debits expense lines per
 * chart account and input VAT, then credits either the payable total or cash, withholding and a
 * deposit balance. It finishes by setting the journal type and document date on the shared book
 * service; failures here are neither caught nor logged.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Logic.Extensions;
using System.Linq.Expressions;
using Core.Util;
using System.Resources;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.GeneralLedger.Rules.OpenAPIRules
{
    public class PurchaseOpenAPIRuleComplierService : OpenAPIRulesComplierService<Purchase, Data.Models.Mongo.MongoDocument>
    {
        public PurchaseOpenAPIRuleComplierService(ICurrentProfile currentProfile
            , IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler
            , IBookOfAccountService<Purchase, Data.Models.Mongo.MongoDocument> bookService
            , IDataHandler<BankAccount> bankAccountHandler
            , IDocumentReferenceService documentReferenceService
            , IDocumentDataHandler<Purchase> documentDataHandler)
            : base(currentProfile: currentProfile
                                  , systemChartOfAccountHandler: systemChartOfAccountHandler
                                  , bookService
                                  , documentReferenceService
                                  , documentDataHandler)
        {
            // The engine gets the same book service instance that the base receives.
            Attach(new PurchaseOpenAPIRuleEngine(bookService: bookService));
        }
    }

    public class PurchaseOpenAPIRuleEngine : IRuleEngine<Purchase, Data.Models.Mongo.MongoDocument>
    {
        private IBookOfAccountService<Purchase, Data.Models.Mongo.MongoDocument> _bookService;
        private List<Rule> rules;

        private int rowAffected;

        public PurchaseOpenAPIRuleEngine(IBookOfAccountService<Purchase, Data.Models.Mongo.MongoDocument> bookService)
        {
            this._bookService = bookService;
            // Left empty, so the gate in Compile adds no condition of its own.
            rules = new List<Rule>();
        }

        public void Compile(IDocumentModel<Purchase, Data.Models.Mongo.MongoDocument> document, IDictionary<int, long> systemChartOfAccounts
            , CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<Purchase, Data.Models.Mongo.MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                var contactGroup = ((BaseMongoDocument)document.CurrentJson).ContactGroup;
                // The defaults describe an unpaid purchase: journal type Receipts and the whole
                // Value credited to AccountPayable.
                var total = document.Current.Value.ToRounding(2);
                var journalType = DocumentTypes.Receipts;
                var advance = document.Current.Collected.ToRounding(2);
                var withholding = document.Current.PaymentWithHeld.ToRounding(2);
                var chartOfAccount = ChartOfAccountId.AccountPayable;

                var remainingCollected = document.Current.RemainingCollected.HasValue ?
                             document.Current.RemainingCollected.Value.ToRounding(2) : decimal.Zero;
                var methodPayment = document.Current.MethodPayment;
                var onBehalf = default(ChartOfAccountId);

                // A positive payment method switches the journal to CashReceipt and the credit
                // account to Cash. It also picks where withholding is credited:
                // OutputVatWaitingForCollection for a customer contact group,
                // OutputVatWaitingForOfferings for any other. When unpaid, onBehalf keeps its
                // default and is never read.
                if (methodPayment != null && methodPayment > 0)
                {
                    journalType = DocumentTypes.CashReceipt;
                    chartOfAccount = ChartOfAccountId.Cash;
                    onBehalf = contactGroup == ContactGroups.Customer ?
                        ChartOfAccountId.OutputVatWaitingForCollection : ChartOfAccountId.OutputVatWaitingForOfferings;
                }

                // Built after journalType is settled, so both descriptions name the journal that
                // is actually posted.
                var description = _bookService.getDescription(mode, document.Current, document.CurrentJson
                      , ReferenDocumentType: DocumentTypes.Purchase
                      , documentTypes: journalType
                      , cultureTyp: CultureType.TH);
                var jsdescripiont = _bookService.getDescription(mode, document.Current, document.CurrentJson
                        , ReferenDocumentType: DocumentTypes.Purchase
                        , documentTypes: journalType
                        , cultureTyp: CultureType.EN);

                document.Current.RuleCompileStatus = RuleCompileStatus.SetCompleted;
                // Expense debits come from the purchase overload of GetJournalItems, summed per
                // chart account so each account gets one debit.
                if (document.CurrentJson.ProductItems != null && document.CurrentJson.ProductItems.Count() > 0)
                {
                    var net = OpenAPIRuleServiceHelper.GetJournalItems(document, systemChartOfAccounts)
                   .GroupBy(n => new { n.ChartOfAccountId })
                   .Select(g => new
                   {
                       ChartOfAccountId = g.Key.ChartOfAccountId,
                       Amount = g.Sum(c => c.Total)
                   })
                   .ToList();

                    foreach (var item in net)
                    {
                        _bookService.AddDebit(document, item.ChartOfAccountId, item.Amount, description, jsdescripiont);

                    }
                }
                if (document.Current.VatAmount != null)
                {
                    // Input VAT goes through ToRounding(2) before it is debited.
                    _bookService.AddDebit(document, systemChartOfAccounts[(int)ChartOfAccountId.InputVat], document.Current.VatAmount.Value.ToRounding(2), description, jsdescripiont);
                }
                if (methodPayment != null && methodPayment > 0)
                {
                    // Withholding posts only when positive, while the advance line posts even when
                    // it is zero.
                    if (withholding > 0)
                    {
                        _bookService.AddCredit(document, systemChartOfAccounts[(int)onBehalf], withholding, description, jsdescripiont);
                    }

                    _bookService.AddCredit(document, systemChartOfAccounts[(int)chartOfAccount], advance, description, jsdescripiont);


                    // This is the cash invoice test with the sides swapped. For example, total
                    // 1070, advance 1000 and withholding 30 leave 40 > 0, so CustomerDeposit is
                    // credited with RemainingCollected; with an advance of 1070 the result is -30
                    // and it is debited.
                    if (total - (advance + withholding) > decimal.Zero)
                    {
                        _bookService.AddCredit(document, systemChartOfAccounts[(int)ChartOfAccountId.CustomerDeposit], remainingCollected, description, jsdescripiont);
                    }
                    else
                    {

                        _bookService.AddDebit(document, systemChartOfAccounts[(int)ChartOfAccountId.CustomerDeposit], remainingCollected, description, jsdescripiont);
                    }
                }
                else
                {
                    // Unpaid: a single credit of the full total to AccountPayable, still looked up
                    // through systemChartOfAccounts.
                    _bookService.AddCredit(document, systemChartOfAccounts[(int)chartOfAccount], total, description, jsdescripiont);
                }
                // Set last, after every line, to the journal type chosen above.
                _bookService.GLdocumentType = journalType;

                _bookService.DocumentDate = document.Current.PublishedOn;
            }
        }
    }
}
