/*
 * Compiles receipt documents into ledger postings and replays them during a rerun. The constructor
 * attaches a set of receipt rules that all share one book service. Rerun either replays a
 * receipt's delete or void journal entry, or recompiles the receipt and hands the resulting
 * journals to the journal entry logic. It then restores the receipt's status and saves it.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// This class is used for compiling rules of receipt document
    /// </summary>
    public class ReceiptRulesComplierService : RulesComplierService<Receipt, MongoDocument>
    {
        private JournalEntryLogic _journalEntryLogic;

        public ReceiptRulesComplierService(JournalEntryLogic journalEntryLogic,
                            ICurrentProfile currentProfile,
                            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
                            IBookOfAccountService<Receipt, MongoDocument> bookService,
                            IDataHandler<Data.BankAccount> bankAccountHandler,
                            IDocumentReferenceService documentReferenceService,
                            IDocumentDataHandler<Receipt> documentDataHandler,
                            IDataHandler<OtherChannels> otherChannelHandler)
        :
        base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;

            // Every attached rule gets the same bookService instance, so values one rule sets on
            // it, such as GLdocumentType and DocumentDate, stay there for the rules that run after
            // it.
            Attach(new ReceiptVoidRules(bookService));
            Attach(new ReceiptDeleteRules(bookService));
            Attach(new ReceiptResetPaymentRules(bookService));
            Attach(new ReceiptResetRules(bookService));
            Attach(new ReceiptDebitCashOnHand(bookService));
            Attach(new ReceiptCreditAwaiting(bookService));
            Attach(new ReceiptCreditReceivePaymentByCashRules(bookService));
            Attach(new ReceiptCreditReceivePaymentByChequeRules(bookService));
            Attach(new ReceiptCreditReceivePaymentByTransfereRules(bookService, bankAccountHandler));
            Attach(new ReceiptCreditReceivePaymentByOtherChannelRules(bookService, otherChannelHandler));
            Attach(new ReceiptCreditReceivePaymentByCreditCardRules(bookService));
            Attach(new ReceiptCreditCashOnHand(bookService));
            Attach(new ReceiptRemaingCollectRules(bookService));
            
        }

        public override void Rerun(IDocumentModel<Receipt, MongoDocument> document, DocumentTypes documentType)
        {
            // A fresh list drops entries left over from earlier compiles, so the recompiled
            // journals contain only this receipt's postings.
            _bookService.BookOfAccount = new List<BookOfAccount>();
            var paymentStatus = document.Current.Status;

            document.Current.RuleCompileStatus = RuleCompileStatus.Fixed;

            // Deletion takes precedence over status: a deleted receipt only replays its delete
            // journal entry and is never recompiled.
            if (document.Current.IsDelete == true)
            {
                _journalEntryLogic.RerunDeleteJournalEntry(document.Current.Id, documentType);
            }
            else if (paymentStatus == ReceiptStatus.Awaiting || paymentStatus == ReceiptStatus.RefundAwaiting)
            {

                // RefundAwaiting is compiled as Awaiting so that the Awaiting rules fire; the
                // original status is put back after the branches.
                document.Current.Status = ReceiptStatus.Awaiting;
                Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, document.Current.StatusInt);
                var Awaitjournal = _bookService.ReComplie(document);

                _journalEntryLogic.RerunAwaitJournalEntry(document.Current.Id, Awaitjournal, false);

            }
            else if (paymentStatus == ReceiptStatus.Paid)
            {
                // A Paid receipt is compiled twice: first as Awaiting to rebuild its awaiting
                // journal, then as Paid to rebuild the payment journal. Both journals go to
                // RerunPaidJournalEntry.
                document.Current.Status = ReceiptStatus.Awaiting;
                Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, document.Current.StatusInt);
                var Awaitjournal = _bookService.ReComplie(document);

                //recompile Paid status
                _bookService.BookOfAccount = new List<BookOfAccount>();
                document.Current.Status = paymentStatus;
                // Passing Awaiting as the previous status presents this as an Awaiting-to-Paid
                // change. ReceiptDebitCashOnHand does not fire here, because the current status is
                // Paid.
                Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, (int)ReceiptStatus.Awaiting);
                var payPaidjournal = _bookService.ReComplie(document);

                _journalEntryLogic.RerunPaidJournalEntry(document.Current.Id, Awaitjournal, payPaidjournal, null);
            }
            else if (paymentStatus == ReceiptStatus.Void)
            {
                // Void receipts are not recompiled; only their void journal entry is replayed.
                _journalEntryLogic.RerunVoidJournalEntry(document.Current.Id, DocumentTypes.Receipt);
            }

            //Save rule compile document
            document.Current.RuleCompileStatus = document.Current.RuleCompileStatus == RuleCompileStatus.Fixed ? RuleCompileStatus.CompleteFix : document.Current.RuleCompileStatus;

            // Restores the status read at the start, which the Awaiting and Paid branches
            // overwrite before compiling.
            document.Current.Status = paymentStatus;

            this._documentDataHandler.Save(CreateUpdateMode.Update, document.Current);
        }

    }

    /// <summary>
    /// Debits the grand total of a receipt that is Awaiting, not deleted and was already Awaiting
    /// before the change, posting under ReceiptNPayment with the published date.
    /// </summary>
    public class ReceiptDebitCashOnHand : IRuleEngine<Receipt, MongoDocument>
    {
        private IBookOfAccountService<Receipt, MongoDocument> _bookService;
        private List<Rule> _rules;
        public ReceiptDebitCashOnHand(IBookOfAccountService<Receipt, MongoDocument> bookService)
        {
            _bookService = bookService;
            _rules = new List<Rule>()
            {
                new Rule("Current.Status", ExpressionType.Equal, ((int)ReceiptStatus.Awaiting).ToString()),
                new Rule("Current.IsDelete", ExpressionType.Equal, "false"),
            };
        }

        public void Compile(IDocumentModel<Receipt, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The extra rule compares Current.Status with previouseStatus, so together with the
            // Awaiting rule it requires previouseStatus to be Awaiting; a previous status of Paid,
            // for example, fails. Copying _rules keeps this per-call rule out of the stored list.
            var rules = new List<Rule>(_rules)
            {
                new Rule("Current.Status", ExpressionType.Equal, previouseStatus.ToString())
            };
            if (RuleEngine.CompileRule<IDocumentModel<Receipt, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.ReceiptNPayment;
                _bookService.DocumentDate = document.Current.PublishedOn;

                // On update, if the receipt's existing postings already include system account
                // 130, the total is debited to 130 and 149 is skipped. Otherwise, including on
                // create, the total goes to 149.
                if (mode == CreateUpdateMode.Update && _bookService.IsContainCashOnHand(document.Current.Id, DocumentTypes.Receipt, _systemChartOfAccounts[130]))
                {
                    _bookService.AddDebit(document, _systemChartOfAccounts[130], documentSummary.GrandTotal);
                    return;
                }
                _bookService.AddDebit(document, _systemChartOfAccounts[149], documentSummary.GrandTotal);
                
            }
        }
    }
}
