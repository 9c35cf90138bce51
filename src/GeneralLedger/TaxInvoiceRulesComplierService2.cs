/*
 * Sets up the general-ledger rules for tax invoices by attaching five rule engines to the base
 * compiler service. The nested cheque engine posts a cheque payment only for an invoice whose
 * credit type is neither transfer nor cheque, and which is paid, paid by cheque, and not deleted.
 * It debits the deposit bank account and credits system chart key 110 when the cheque cashes later
 * than the payment date, or key 109 otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;

namespace Dallanix.Logic.GeneralLedger
{
    public class TaxInvoiceRulesComplierService2 : RulesComplierService<Invoice, MongoDocument>, IExternalRuleComplierService<Invoice, MongoDocument>
    {
        private IJournalLogic _journalEntryLogic;
        public TaxInvoiceRulesComplierService2(IJournalLogic journalEntryLogic, ICurrentProfile currentProfile, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, IBookOfAccountService<Invoice, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler, Dallanix.Logic.Interfaces.IDocumentReferenceService documentReferenceService, IDocumentDataHandler<Invoice> documentDataHandler, IDataHandler<OtherChannels> otherChannelHandler) : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            // All five engines receive the one book service that the base class also gets.
            Attach(new TaxInvoiceVoidRules(bookService));
            Attach(new TaxInvoiceDeleteRules(bookService));
            Attach(new TaxInvoiceResetPaymentRules(bookService));
            Attach(new TaxInvoiceResetRules(bookService));
            Attach(new TaxInvoiceChequeRulesByChequeReceiptRules(bookService));
        }

        public class TaxInvoiceChequeRulesByChequeReceiptRules : IRuleEngine<Invoice, MongoDocument>
        {

            private IBookOfAccountService<Invoice, MongoDocument> _bookService;
            private List<Rule> rules = new List<Rule>();
            public TaxInvoiceChequeRulesByChequeReceiptRules(IBookOfAccountService<Invoice, MongoDocument> bookService)
            {
                this._bookService = bookService;
                // These two rules read the credit type from CurrentJson rather than Current. An
                // invoice whose credit type is Transfer or Cheque fails one of them and gets no
                // posting from this engine.
                rules.Add(new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual, ((int)InvoiceCreditType.Transfer).ToString()));
                rules.Add(new Rule("CurrentJson.CreditType", System.Linq.Expressions.ExpressionType.NotEqual, ((int)InvoiceCreditType.Cheque).ToString()));
                // Status and payment method are compared using the integer text of the receipt
                // enums.
                rules.Add(new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)ReceiptStatus.Paid).ToString()));
                rules.Add(new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)ReceiptMethodPayments.ByCheque).ToString()));
                rules.Add(new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"));
            }

            public void Compile(Data.Models.DocumentModels.IDocumentModel<Invoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
            {
                // All five rules must hold; the predicates are compiled again on each call.
                if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Invoice, MongoDocument>>(this.rules).All(rule => rule(document)))
                {
                    // The time of day on the cashing date is dropped before the comparison. A
                    // cashing date later than the payment date selects key 110; an equal or
                    // missing date selects key 109.
                    if (document.Current.ChequeCashingDate.HasValue && (document.Current.ChequeCashingDate.Value.Date > document.Current.DatePayment.Value))
                    {


                        // Both sides post the collected amount rounded to two places, which keeps
                        // the entry balanced. This throws if ChequeDepositBankId is null or if the
                        // chosen key is not in the map.
                        _bookService.AddDebit(document, (int)document.Current.ChequeDepositBankId.Value, document.Current.Collected.ToRounding(2));
                        _bookService.AddCredit(document, _systemChartOfAccounts[110], document.Current.Collected.ToRounding(2));
                    }
                    else
                    {


                        _bookService.AddDebit(document, (int)document.Current.ChequeDepositBankId.Value, document.Current.Collected.ToRounding(2));
                        _bookService.AddCredit(document, _systemChartOfAccounts[109], document.Current.Collected.ToRounding(2));
                    }

                }
            }
        }
    }
}
