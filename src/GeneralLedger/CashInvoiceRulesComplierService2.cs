/*
 * Sets up the general-ledger rules for cash invoices by attaching five rule engines to the base
 * compiler service. The nested cheque engine posts a balanced entry for an invoice that is paid by
 * cheque and not deleted. It debits the cheque deposit bank account and credits the account under
 * key 110 or key 109 of the system chart map, depending on whether the cheque cashes after the
 * payment date.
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
    public class CashInvoiceRulesComplierService2 : RulesComplierService<CashInvoice, MongoDocument>, IExternalRuleComplierService<CashInvoice, MongoDocument>
    {
        private IJournalLogic _journalEntryLogic;
        public CashInvoiceRulesComplierService2(IJournalLogic journalEntryLogic, ICurrentProfile currentProfile, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, IBookOfAccountService<CashInvoice, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler, Dallanix.Logic.Interfaces.IDocumentReferenceService documentReferenceService, IDocumentDataHandler<CashInvoice> documentDataHandler, IDataHandler<OtherChannels> dataHandlerOtherChannel) : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            // Each engine is given the same book service, so all their postings go to one shared
            // book.
            Attach(new CashInvoiceVoidRules(bookService));
            Attach(new CashInvoiceDeleteRules(bookService));
            Attach(new CashInvoiceResetPaymentRules(bookService));
            Attach(new CashInvoiceResetRules(bookService));
            Attach(new CashInvoiceChequeRulesByChequeReceiptRules(bookService));

        }
       
        public class CashInvoiceChequeRulesByChequeReceiptRules : IRuleEngine<CashInvoice, MongoDocument>
        {

            private IBookOfAccountService<CashInvoice, MongoDocument> _bookService;
            private List<Rule> rules = new List<Rule>();
            public CashInvoiceChequeRulesByChequeReceiptRules(IBookOfAccountService<CashInvoice, MongoDocument> bookService)
            {
                this._bookService = bookService;
                // Each rule compares the value at a property path with a string, so enum values
                // are written as their integer text. The status is checked against the receipt's
                // Paid value.
                rules.Add(new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)ReceiptStatus.Paid).ToString()));
                rules.Add(new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)ReceiptMethodPayments.ByCheque).ToString()));
                // The value given for the deleted flag is the lowercase string "false".
                rules.Add(new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false"));
            }

            /// <summary>
            /// Compiles the rule list into predicates on every call and posts only when every one
            /// of them holds. If any rule fails, nothing is posted.
            /// </summary>
            public void Compile(Data.Models.DocumentModels.IDocumentModel<CashInvoice, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
            {
                if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<CashInvoice, MongoDocument>>(this.rules).All(rule => rule(document)))
                {
                    // Only the date part of the cashing date is compared, and DatePayment must
                    // have a value whenever a cashing date is set. If the cashing date is two days
                    // after payment, the credit goes to key 110. If it is the same day, or there
                    // is no cashing date, the credit goes to key 109.
                    if (document.Current.ChequeCashingDate.HasValue && (document.Current.ChequeCashingDate.Value.Date > document.Current.DatePayment.Value))
                    {


                        // Both sides use the same amount rounded to two decimals, so the entry
                        // balances. ChequeDepositBankId must have a value, and key 110 must be in
                        // the map, or these calls throw.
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
