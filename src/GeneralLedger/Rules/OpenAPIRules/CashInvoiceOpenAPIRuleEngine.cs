/*
 * Books a cash invoice that comes in through the Open API. The compiler service attaches one rule
 * engine. Its Compile builds Thai and English descriptions, debits what was received, and credits
 * revenue per chart account and VAT, all through the shared book service. Revenue credits come
 * from OpenAPIRuleServiceHelper.GetJournalItems, summed per account. After the lines, the engine
 * sets the journal type and document date on the book service, and its rule list is left empty.
 */
using Dallanix.Data.Models.Mongo;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger.Rules.OpenAPIRules
{
    public class CashInvoiceOpenAPIRulesComplierService : OpenAPIRulesComplierService<CashInvoice, MongoDocument>
    {
        public CashInvoiceOpenAPIRulesComplierService(ICurrentProfile currentProfile
            , IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler
            , IBookOfAccountService<CashInvoice, MongoDocument> bookService
            , IDataHandler<BankAccount> bankAccountHandler
            , IDocumentReferenceService documentReferenceService
            , IDocumentDataHandler<CashInvoice> documentDataHandler)
            : base(currentProfile: currentProfile, systemChartOfAccountHandler: systemChartOfAccountHandler, bookService, documentReferenceService, documentDataHandler)
        {
            // The engine gets the same book service instance that was passed to the base.
            Attach(new CashInvoiceOpenAPIRuleEngine(bookService: bookService));
        }
    }

    public class CashInvoiceOpenAPIRuleEngine : IRuleEngine<CashInvoice, MongoDocument>
    {
        private IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
        private List<Rule> rules;

        private int rowAffected;

        public CashInvoiceOpenAPIRuleEngine(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
        {
            this._bookService = bookService;
            // No rules are added, so the gate in Compile sets no condition of its own;
            // Enumerable.All is true for an empty sequence.
            rules = new List<Rule>();
        }

        public void Compile(IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> systemChartOfAccounts
            , CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<CashInvoice, MongoDocument>>(rules).All(rule => rule.Invoke(document)))
            {
                // Failures are logged and rethrown, so the compiler saves none of the lines already
                // added and marks the document ERROR instead of SetCompleted.
                try
                {
                    // Two descriptions are built, Thai and English, both for a cash invoice that
                    // refers to an invoice; every journal line below receives both.
                    var description = _bookService.getDescription(mode, document.Current, document.CurrentJson
                        , ReferenDocumentType: DocumentTypes.Invoice
                        , documentTypes: DocumentTypes.CashInvoice
                        , cultureTyp: CultureType.TH);
                    var jsdescripiont = _bookService.getDescription(mode, document.Current, document.CurrentJson
                         , ReferenDocumentType: DocumentTypes.Invoice
                         , documentTypes: DocumentTypes.CashInvoice
                         , cultureTyp: CultureType.EN);
                    document.Current.RuleCompileStatus = RuleCompileStatus.SetCompleted;

                    // The amounts are passed through ToRounding(2) before posting, and a null
                    // RemainingCollected counts as zero.
                    decimal Value = document.Current.Value.ToRounding(2);
                    decimal Collected = document.Current.Collected.ToRounding(2);
                    decimal PaymentWithHeld = document.Current.PaymentWithHeld.ToRounding(2);
                    decimal RemainingCollected = document.Current.RemainingCollected.HasValue ?
                        document.Current.RemainingCollected.Value.ToRounding(2) : decimal.Zero;

                    // A positive MethodPayment marks a paid invoice: Cash is debited with the
                    // collected amount, WhtBeforeDue with the withholding, and the rest is settled
                    // against CustomerDeposit. A null or zero MethodPayment instead debits
                    // RevenueReceipt with the full Value.
                    if (document.Current.MethodPayment != null && document.Current.MethodPayment > 0)
                    {
                        // Indexing systemChartOfAccounts can throw KeyNotFoundException when a
                        // system account is not mapped; the catch below logs it and rethrows.
                        _bookService.AddDebit(document, systemChartOfAccounts[(int)ChartOfAccountId.Cash], Collected, description, jsdescripiont);

                        _bookService.AddDebit(document, systemChartOfAccounts[(int)ChartOfAccountId.WhtBeforeDue], PaymentWithHeld, description, jsdescripiont);//ลดหนี้ภาษีหัก ณ ที่จ่าย

                        // The side is chosen by Value minus (Collected + withholding), but the
                        // amount posted is RemainingCollected. For example, Value 1000, Collected
                        // 900 and withholding 30 give 70 > 0, so CustomerDeposit is debited; with
                        // Collected 1000 the result is -30 and it is credited.
                        if (Value - (Collected + PaymentWithHeld) > decimal.Zero)
                        {
                            _bookService.AddDebit(document, systemChartOfAccounts[(int)ChartOfAccountId.CustomerDeposit], RemainingCollected, description, jsdescripiont);
                        }
                        else
                        {
                            _bookService.AddCredit(document, systemChartOfAccounts[(int)ChartOfAccountId.CustomerDeposit], RemainingCollected, description, jsdescripiont);
                        }
                    }
                    else
                    {
                        _bookService.AddDebit(document, systemChartOfAccounts[(int)ChartOfAccountId.RevenueReceipt], Value, description, jsdescripiont);
                    }

                    // Product lines are revalued net of the header discount and VAT, then summed
                    // per chart account so each account gets one credit; two lines of 100 and 50
                    // on the same account become one credit of 150.
                    if (document.CurrentJson.ProductItems != null && document.CurrentJson.ProductItems.Count() > 0)
                    {
                        var net = OpenAPIRuleServiceHelper.GetJournalItems(document)
                      .GroupBy(n => new { n.ChartOfAccountId })
                      .Select(g => new
                      {
                          ChartOfAccountId = g.Key.ChartOfAccountId,
                          Amount = g.Sum(c => c.Total)
                      })
                      .ToList();

                        foreach (var item in net)
                        {
                            _bookService.AddCredit(document, item.ChartOfAccountId, item.Amount, description, jsdescripiont);
                        }
                    }

                    if (document.Current.VatAmount != null)
                    {
                        // VAT is credited with VatAmount as stored, without the ToRounding step
                        // the other amounts get.
                        _bookService.AddCredit(document, systemChartOfAccounts[(int)ChartOfAccountId.Vat], document.Current.VatAmount.Value, description, jsdescripiont);
                    }

                    // Set only after every line is added, so a failure above leaves the book
                    // service without this journal type or date.
                    _bookService.GLdocumentType = DocumentTypes.CashInvoice;
                    _bookService.DocumentDate = document.Current.PublishedOn;
                }
                catch (Exception ex)
                {
                    // Written with category "Cash Invoice Rule Error" and priority 9 before the
                    // exception is rethrown unchanged.
                    Logger.Write(ex, "Cash Invoice Rule Error", 9);
                    throw;
                }
            }
        }
    }
}
