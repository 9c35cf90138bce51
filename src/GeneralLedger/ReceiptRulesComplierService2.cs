/*
 * Sets up the general-ledger rules for receipts by attaching five rule engines to the base
 * compiler service. The nested cheque engine checks that a receipt is paid, paid by cheque, and
 * not deleted. It then debits the receipt's deposit bank account with the rounded collected amount
 * and credits the same amount to system chart key 110 when the cheque cashes after the payment
 * date, or to key 109 otherwise.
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
    public class ReceiptRulesComplierService2 : RulesComplierService<Receipt, MongoDocument>, IExternalRuleComplierService<Receipt, MongoDocument>
    {
        /// <summary>
        /// The concrete JournalEntryLogic type is stored here, not an interface.
        /// </summary>
        private JournalEntryLogic _journalEntryLogic;

        public ReceiptRulesComplierService2(JournalEntryLogic journalEntryLogic, ICurrentProfile currentProfile, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, IBookOfAccountService<Receipt, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler, Dallanix.Logic.Interfaces.IDocumentReferenceService documentReferenceService, IDocumentDataHandler<Receipt> documentDataHandler, IDataHandler<OtherChannels> otherChannelHandler) : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            // The same book service instance goes to every attached engine.
            Attach(new ReceiptVoidRules(bookService));
            Attach(new ReceiptDeleteRules(bookService));
            Attach(new ReceiptResetPaymentRules(bookService));
            Attach(new ReceiptResetRules(bookService));
            Attach(new ReceiptCreditReceivePaymentByChequeReceiptRules(bookService));
        }

        /// <summary>
        /// Like the invoice variants, this engine has an IsDelete rule, so a deleted receipt
        /// is not posted.
        /// </summary>
        public class ReceiptCreditReceivePaymentByChequeReceiptRules : IRuleEngine<Receipt, MongoDocument>
        {

            private IBookOfAccountService<Receipt, MongoDocument> _bookService;
            private List<Rule> rules = new List<Rule>();
            public ReceiptCreditReceivePaymentByChequeReceiptRules(IBookOfAccountService<Receipt, MongoDocument> bookService)
            {
                this._bookService = bookService;
                rules.Add(new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)ReceiptStatus.Paid).ToString()));
                rules.Add(new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, ((int)ReceiptMethodPayments.ByCheque).ToString()));
                // false.ToString() produces "False", so this rule compares the deleted flag with
                // that capitalised text.
                rules.Add(new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, false.ToString()));
            }

            /// <summary>
            /// Builds the predicates from the rule list on each call. A single failing rule means
            /// nothing is posted for the receipt.
            /// </summary>
            public void Compile(Data.Models.DocumentModels.IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
            {
                if (RuleEngine.CompileRule<Data.Models.DocumentModels.IDocumentModel<Receipt, MongoDocument>>(this.rules).All(rule => rule(document)))
                {
                    // Only the date component of the cashing date is compared against DatePayment.
                    // A cashing date on the same day as payment falls to the else branch and key
                    // 109. DatePayment.Value throws if a cashing date exists without a payment
                    // date.
                    if (document.Current.ChequeCashingDate.HasValue && (document.Current.ChequeCashingDate.Value.Date > document.Current.DatePayment.Value))
                    {


                        // The debit and the credit carry the identical two-decimal amount. A
                        // missing deposit bank id, or a missing key 110 or 109 in the map, makes
                        // the posting throw before it completes.
                        _bookService.AddDebit(document, (int)document.Current.ChequeDepositBankId.Value, document.Current.Collected.ToRounding(2));
                        _bookService.AddCredit(document, _systemChartOfAccounts[110], document.Current.Collected.ToRounding(2));
                    }
                    else
                    {


                        _bookService.AddDebit(document,(int) document.Current.ChequeDepositBankId.Value, document.Current.Collected.ToRounding(2));
                        _bookService.AddCredit(document, _systemChartOfAccounts[109], document.Current.Collected.ToRounding(2));
                    }

                }
            }
        }
    }
}
