/*
 * Builds the purchase ledger pipeline: each rule class and an external supplier-invoice rule are
 * attached around one shared book service, and Rerun replays them to rebuild a purchase's journal
 * entries. Rerun clears the book service's entries before each pass and temporarily forces the
 * document's status so the status-keyed rules fire. It then takes each pass's result through
 * ReComplie and hands it to the journal logic. At the end it restores the original status and
 * saves the document, except for deleted documents, which return early.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.GeneralLedger
{
    public class PurchaseRulesComplierService: RulesComplierService<Purchase,MongoDocument>
    {
        IJournalLogic _journalEntryLogic;
        /// <summary>
        /// Kept as a field as well as attached, so Rerun can compile the supplier-invoice pass on
        /// its own.
        /// </summary>
        IExternalRuleComplierService<Purchase, MongoDocument> _purchaseSupplierInvoiceRule;
        public PurchaseRulesComplierService(IJournalLogic journalEntryLogic,
            Data.ICurrentProfile currentProfile, 
            Data.IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            IBookOfAccountService<Purchase, MongoDocument> bookService,
            IDataHandler<BankAccount> bankAccountHandler,
            IContactService contactService,
            IDocumentReferenceService documentReferenceService,
            IDocumentDataHandler<Purchase> documentDataHandler, 
            IExternalRuleComplierService<Purchase, MongoDocument> purchaseSupplierInvoiceRule,
            IDataHandler<PettyCash> pettyCashHandler, 
            IDataHandler<Cheque> dataHandlerCheque,
            IDataHandler<CreditCard> dataHandlerCreditCard,
            IDataHandler<OtherChannels> dataHandlerOtherChannel
            ) : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler,bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            // Every rule receives the same bookService instance, so the GL type, date and entries
            // each rule sets land in one shared book.
            Attach(new PurchaseVoidRules(bookService));
            Attach(new PurchaseResetPaymentRules(bookService));
            Attach(new PurchaseResetToApprovePaymentRules(bookService));
            Attach(new PurchaseDeleteRules(bookService));
            Attach(new PurchaseResetRules(bookService));
            Attach(new PurchaseDebitRules(bookService,currentProfile));
            Attach(new PurchaseCreditTradePayableRules(bookService));
            Attach(new PurchaseDebitTradePayableRules(bookService));
            Attach(new PurchasePaidCashRules(bookService,contactService));
            Attach(new PurchasePaidChequeRules(bookService, bankAccountHandler,contactService,dataHandlerCheque));
            Attach(new PurchasePaidTransferRules(bookService, bankAccountHandler,contactService));
            Attach(new PurchasePaidPettyCashRules(bookService, pettyCashHandler,contactService));
            Attach(new PurchasePaidOtherChannelRules(bookService, dataHandlerOtherChannel,contactService));
            Attach(new PurchasePaidCreditCardRules(bookService, contactService, dataHandlerCreditCard));
            Attach(new PurchaseRemaingCollectRules(bookService));
            AttachExternalRuleComplier(purchaseSupplierInvoiceRule);
            this._purchaseSupplierInvoiceRule = purchaseSupplierInvoiceRule;
        }

        public override void Rerun(IDocumentModel<Purchase, MongoDocument> document, DocumentTypes documentType)
        {
            // Starts from an empty book so entries from an earlier compile are not carried into
            // this one.
            _bookService.BookOfAccount = new List<BookOfAccount>();
            
            var PreviousStatus = document.Current.Status;
            document.Current.RuleCompileStatus = RuleCompileStatus.Intialized;

            // Deleted purchases only rerun the delete journal entry. The early return skips the
            // status restore and the save below.
            if (document.Current.IsDelete)
            {
                _journalEntryLogic.RerunDeleteJournalEntry(document.Current.Id, documentType);

                return;
            }


            // Approved is compiled as Submit. StatusInt is passed as previouseStatus, so the
            // equality rules in PurchaseDebitRules and PurchaseCreditTradePayableRules can match,
            // while the Paid-only trade-payable debit cannot.
            if (PreviousStatus == PurchaseStatus.Submit || PreviousStatus==PurchaseStatus.Approved)
            {                
                document.Current.Status = PurchaseStatus.Submit;

                
                Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, document.Current.StatusInt);
                
                var DocumentSummaryBook = _bookService.ReComplie(document);

                // The returned id links the supplier-invoice entry below to this await entry. The
                // flag passes whether the invoice status is Receive.
                var JournalBookId = _journalEntryLogic.RerunAwaitJournalEntry(document.Current.Id, DocumentSummaryBook,
                    document.Current.SupplierInvoiceStatus==SupplierInvoiceStatus.Receive);
                // Cleared again so the supplier-invoice pass yields only its own entries.
                _bookService.BookOfAccount = new List<BookOfAccount>();
                if (document.Current.SupplierInvoiceStatus == SupplierInvoiceStatus.Receive)
                {
                    _purchaseSupplierInvoiceRule.Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, document.Current.StatusInt);

                    var BookInvoice = _bookService.ReComplie(document);

                    _journalEntryLogic.RerunSupplierInvoiceJournalEntry(document.Current.Id, JournalBookId, BookInvoice, false);

                }
            }
            else if (PreviousStatus == PurchaseStatus.Paid)
            {

                // A paid purchase is replayed in two passes: first as Submit to rebuild the await
                // entries, then as Paid.
                document.Current.Status = PurchaseStatus.Submit;

                Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, document.Current.StatusInt);

                var BookAwait = _bookService.ReComplie(document);

                _bookService.BookOfAccount = new List<BookOfAccount>();
                document.Current.Status = PurchaseStatus.Paid;

                // Passing Submit as previouseStatus makes the Paid status compare greater, which
                // PurchaseDebitTradePayableRules requires. The Submit-only rules do not match in
                // this pass.
                Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, (int)PurchaseStatus.Submit);

                var BookPaid = _bookService.ReComplie(document);

                if (document.Current.SupplierInvoiceStatus == SupplierInvoiceStatus.Receive)
                {
                    _bookService.BookOfAccount = new List<BookOfAccount>();

                    _purchaseSupplierInvoiceRule.Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, document.Current.StatusInt);
                    var BookSupplierInvoice = _bookService.ReComplie(document);

                    _journalEntryLogic.RerunPaidJournalEntry(document.Current.Id, BookAwait, BookPaid, BookSupplierInvoice);
                }
                else
                {
                    // With no received invoice, the paid entry is rerun with a null
                    // supplier-invoice book.
                    _journalEntryLogic.RerunPaidJournalEntry(document.Current.Id, BookAwait, BookPaid,null);
                }

            }
            else if (PreviousStatus ==PurchaseStatus.Void)
            {
                // Uses the fixed PurchaseDocument type rather than the documentType argument.
                _journalEntryLogic.RerunVoidJournalEntry(document.Current.Id, DocumentTypes.PurchaseDocument);
            }

            // Statuses other than the four handled above reach here with no pass run. Updated is
            // promoted to ReRunningAndPosting; any other value, including the Intialized set
            // above, is kept.
            document.Current.RuleCompileStatus = document.Current.RuleCompileStatus == RuleCompileStatus.Updated ? RuleCompileStatus.ReRunningAndPosting:document.Current.RuleCompileStatus;
            // Puts back the status saved at the start, so an Approved or Paid purchase is not
            // stored as Submit.
            document.Current.Status = PreviousStatus;

            _documentDataHandler.Save(CreateUpdateMode.Update, document.Current);
        }
    }
}
