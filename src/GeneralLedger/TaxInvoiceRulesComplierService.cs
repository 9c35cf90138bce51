/*
 * Builds the tax-invoice rules compiler and reruns its ledger postings. The constructor attaches
 * the void, delete, reset, debit and credit rules, and each gets the same book service instance,
 * so any type, date or flag one rule sets on it is seen by the others. Rerun clears that service
 * and recompiles the invoice as awaiting and, for paid invoices, again as paid. It hands the
 * resulting entries to the journal logic, then saves the document with its original status
 * restored.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.Interfaces;
using System.Collections.Generic;

namespace Dallanix.Logic.GeneralLedger
{
    public class TaxInvoiceRulesComplierService : RulesComplierService<global::Dallanix.Data.Invoice, MongoDocument>
    {
        /// <summary>
        /// Used by Rerun to replace the journal entries of deleted, awaiting, paid and voided
        /// invoices.
        /// </summary>
        private IJournalLogic _journalEntryLogic;
        public TaxInvoiceRulesComplierService(IJournalLogic journalEntryLogic, ICurrentProfile currentProfile,
                                                                   IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
                                                                   IBookOfAccountService<global::Dallanix.Data.Invoice, MongoDocument> bookService,
                                                                   IDataHandler<BankAccount> bankAccountHandler,
                                                                   IDocumentReferenceService documentReferenceService,
                                                                   IDocumentDataHandler<global::Dallanix.Data.Invoice> documentDataHandler,
                                                                   IDataHandler<OtherChannels> otherChannelHandler
            )
                               : base(currentProfile, systemChartOfAccountHandler,documentReferenceService,documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            // Each rule is created once per compiler service. Only the transfer and other-channel
            // rules receive the extra bank-account and other-channel handlers.
            Attach(new TaxInvoiceVoidRules(bookService));
            Attach(new TaxInvoiceDeleteRules(bookService));

            Attach(new TaxInvoiceResetPaymentRules(bookService));
            Attach(new TaxInvoiceResetRules(bookService));

            Attach(new TaxInvoiceDebitCashOnHand(bookService));
            Attach(new TaxInvoiceCreditRules(bookService));
            Attach(new TaxInvoiceInvoiceCashRules(bookService));
            Attach(new TaxInvoiceChequeRules(bookService));
            Attach(new TaxInvoiceTransferRules(bookService, bankAccountHandler));
            Attach(new TaxInvoiceCreditCardRules(bookService));
            Attach(new TaxInvoiceOtherChannelRules(bookService, otherChannelHandler));
            Attach(new TaxInvoiceWithHeldTax(bookService));

            Attach(new TaxInvoiceDeposit(bookService));
            Attach(new TaxInvoiceReverseDeposit(bookService));
            Attach(new TaxInvoiceIncome(bookService));
            Attach(new TaxInvoiceVatIncome(bookService));
            Attach(new TaxInvoiceCreditWithBillingNote(bookService));
            Attach(new TaxInvoiceCashWithBillingNote(bookService));
            Attach(new TaxInvoiceCreditCashOnHand(bookService));
            Attach(new TaxInvoiceRemaingCollectRules(bookService));

        }
        public override void Rerun(global::Dallanix.Data.Models.DocumentModels.IDocumentModel<Data.Invoice, MongoDocument> document, DocumentTypes documentType)
        {
           
            // Starts from an empty book and a cleared IsBLAccountingRule so that entries or the
            // flag left by an earlier compile on this shared service do not leak into the rerun.
            _bookService.BookOfAccount = new List<Dallanix.Data.BookOfAccount>();
            _bookService.IsBLAccountingRule = false;
            // The real status is kept here because the compile passes below overwrite Status; it
            // is written back before saving.
            var docStatus = document.Current.Status;
            // Mismatch marks the rerun as in progress. If nothing during compilation changes it,
            // the end of the method turns it into Fix.
            document.Current.RuleCompileStatus = RuleCompileStatus.Mismatch;
            if (document.Current.IsDelete)
            {
                _journalEntryLogic.RerunDeleteJournalEntry(document.Current.Id, documentType);
            }
            else
            {
                switch (docStatus)
                {
                    // Every unpaid, non-voided state is compiled as Awaiting, with StatusInt
                    // passed as the previous status. The recompiled entries then replace the
                    // awaiting journal entry.
                    case InvoiceStatus.Awaiting:
                    case InvoiceStatus.Approved:
                    case InvoiceStatus.WaitWithheldTax:
                    case InvoiceStatus.PartialPaid:
                        {
                            document.Current.Status = InvoiceStatus.Awaiting;
                            Complie(document.Current.CompanyId, document, CreateUpdateMode.Edit, documentType, (int)document.Current.StatusInt);
                            _journalEntryLogic.RerunAwaitJournalEntry(document.Current.Id, _bookService.ReComplie(document));
                        }
                        break;
                    case InvoiceStatus.Paid:
                        {
                            // Paid invoices are compiled twice, and this first pass, run as
                            // Awaiting, yields the awaiting entries.
                            document.Current.Status = InvoiceStatus.Awaiting;
                            Complie(document.Current.CompanyId, document, CreateUpdateMode.Edit, documentType, (int)document.Current.StatusInt);
                            var statusAwait = _bookService.ReComplie(document);
                            // The book is emptied between passes so the paid result holds only the
                            // second pass's entries.
                            _bookService.BookOfAccount = new List<Dallanix.Data.BookOfAccount>();
                            document.Current.Status = InvoiceStatus.Paid;
                            // The second pass has current Paid and previous Awaiting. The
                            // cash-on-hand and credit rules, which need current to equal previous,
                            // fail, while the cash, cheque and transfer rules, which need Paid,
                            // can post.
                            Complie(document.Current.CompanyId, document, CreateUpdateMode.Edit, documentType, (int)InvoiceStatus.Awaiting);
                            var statusPaid = _bookService.ReComplie(document);
                            _journalEntryLogic.RerunPaidJournalEntry(document.Current.Id, statusAwait, statusPaid);
                            break;
                        }
                    // Voided invoices are not recompiled; the journal logic gets only the id and
                    // type. A status not listed here makes no journal change.
                    case InvoiceStatus.Voided:
                        _journalEntryLogic.RerunVoidJournalEntry(document.Current.Id, documentType);
                        break;
                }
            }
            // Any status the compile set other than Mismatch is kept as it is.
            document.Current.RuleCompileStatus = document.Current.RuleCompileStatus == RuleCompileStatus.Mismatch ? RuleCompileStatus.Fix : document.Current.RuleCompileStatus;
            document.Current.Status = docStatus;
            // Saves in Edit mode after the status is restored, so the temporary status used for
            // compiling is not what gets saved.
            _documentDataHandler.Save(CreateUpdateMode.Edit, document.Current);
        }

    }
}
