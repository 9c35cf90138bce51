/*
 * Assembles the ledger rules for cash invoices and re-posts an invoice's journal entries. The
 * constructor attaches the cash invoice rules to the base compiler, passing the same book service
 * to each and extra handlers to the rules that need them. Rerun clears the book service's pending
 * lines and picks a path by the deletion flag and status. It compiles with the status temporarily
 * overwritten and hands the resulting journal entries to the journal logic. Finally it restores
 * the real status and saves the document.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.GeneralLedger
{
    public class CashInvoiceRulesComplierService : RulesComplierService<Data.Models.CashInvoice, MongoDocument>
    {
        IJournalLogic _journalEntryLogic = null;
        public CashInvoiceRulesComplierService(IJournalLogic journalEntryLogic, ICurrentProfile currentProfile, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, IBookOfAccountService<CashInvoice, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler, IDocumentReferenceService documentReferenceService, IDocumentDataHandler<Data.Models.CashInvoice> documentDataHandler,
            IDataHandler<OtherChannels> dataHandlerOtherChannel)
            : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            // Each rule below receives the bookService that is also passed to the base
            // constructor.
            Attach(new CashInvoiceVoidRules(bookService));
            Attach(new CashInvoiceDeleteRules(bookService));
            Attach(new CashInvoiceResetPaymentRules(bookService));
            Attach(new CashInvoiceResetRules(bookService));
            Attach(new CashInvoiceDebitCashOnHand(bookService));
            Attach(new CashInvoiceCashRules(bookService));
            Attach(new CashInvoiceChequeRules(bookService));
            // Only the transfer and other-channel rules take an extra handler, which they use to
            // resolve the receiving account.
            Attach(new CashInvoiceTransferRules(bookService, bankAccountHandler));
            Attach(new CashInvoiceCreditCardRules(bookService));
            Attach(new CashInvoiceWithHeldTax(bookService));
            Attach(new CashInvoiceOtherChannelRules(bookService, dataHandlerOtherChannel));
            Attach(new CashInvoiceDeposit(bookService));
            Attach(new CashInvoiceReverseDeposit(bookService));
            Attach(new CashInvoiceIncome(bookService));
            Attach(new CashInvoiceVatIncome(bookService));
            Attach(new CashInvoiceCreditCashOnHand(bookService));
            Attach(new CashInvoiceRemaingCollectRules(bookService));
        }


        public override void Rerun(Data.Models.DocumentModels.IDocumentModel<Data.Models.CashInvoice, Data.Models.Mongo.MongoDocument> document, DocumentTypes documentType)
        {
            // Starting from an empty line list keeps lines from any earlier compile out of this
            // rerun.
            _bookService.BookOfAccount = new List<BookOfAccount>();

            // The real status is kept here because the branches below overwrite Status for
            // compiling; it is put back before saving.
            var lastStatus = document.Current.Status;
            document.Current.RuleCompileStatus = RuleCompileStatus.Starting;
            if (document.Current.IsDelete)
            {
                // A deleted invoice is not recompiled; only its delete journal entry is rerun.
                _journalEntryLogic.RerunDeleteJournalEntry(document.Current.Id, documentType);
            }
            else if (document.Current.Status == CashInvoiceStatus.Create || document.Current.Status == CashInvoiceStatus.Post || document.Current.Status == CashInvoiceStatus.PartiallyPaid)
            {
                // Create, Post and PartiallyPaid invoices are all recompiled as Create, and the
                // rebuilt entry is passed on as the awaiting journal entry.
                document.Current.Status = CashInvoiceStatus.Create;
                Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, document.Current.StatusInt);
                _journalEntryLogic.RerunAwaitJournalEntry(document.Current.Id, _bookService.ReComplie(document), false);
            }
            else if (lastStatus == CashInvoiceStatus.Paid)
            {
                // The Paid path needs two entries. This first pass compiles as Create with
                // previous status Create, the pair of statuses that CashInvoiceDebitCashOnHand's
                // conditions accept, to rebuild the original entry.
                document.Current.Status = CashInvoiceStatus.Create;
                Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, (int)CashInvoiceStatus.Create);
                JournalEntry previous = _bookService.ReComplie(document);
                // Clears the first pass's lines so the second pass starts empty.
                _bookService.BookOfAccount = new List<BookOfAccount>();

                // The second pass compiles as Paid, the status required by the cash, cheque and
                // transfer rules, to rebuild the payment entry. Both entries then go to
                // RerunPaidJournalEntry.
                document.Current.Status = CashInvoiceStatus.Paid;
                Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, (int)CashInvoiceStatus.Create);
                JournalEntry paidReverse = _bookService.ReComplie(document);
                _journalEntryLogic.RerunPaidJournalEntry(document.Current.Id, previous, paidReverse, null);
            }
            else if (document.Current.Status == CashInvoiceStatus.Void)
            {
                // A void invoice is not recompiled; only its void journal entry is rerun. An
                // invoice in any other status skips every branch and is only saved.
                _journalEntryLogic.RerunVoidJournalEntry(document.Current.Id, DocumentTypes.CashInvoice);
            }


            // Success is recorded only if RuleCompileStatus is still Starting; any other status
            // set during the branch is kept.
            document.Current.RuleCompileStatus = (document.Current.RuleCompileStatus == RuleCompileStatus.Starting ? RuleCompileStatus.Success : document.Current.RuleCompileStatus);
            document.Current.Status = lastStatus;
            // The document is saved in Update mode with its original status and the compile status
            // just set.
            _documentDataHandler.Save(CreateUpdateMode.Update, document.Current);
        }
    }
}
