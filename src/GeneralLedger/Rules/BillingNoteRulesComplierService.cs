/*
 * Runs the billing note ledger rules and regenerates their journal entries. The constructor
 * attaches eight rule objects that all share the injected book service, so the entries each one
 * adds go into one shared book. For notes flagged for rule compilation, Rerun clears that book and
 * marks the note as regenerating. It then picks a journal action from the note's delete flag and
 * status, restores the original status, and saves the note.
 */
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Web;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BillingNoteRulesComplierService : RulesComplierService<BillingNote, MongoDocument>
    {
        private IJournalLogic _journalEntryLogic;
        public BillingNoteRulesComplierService(IJournalLogic journalEntryLogic, ICurrentProfile currentProfile
            , IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler
            , IBookOfAccountService<BillingNote, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler,
               IDocumentReferenceService documentReferenceService,IDocumentDataHandler<BillingNote> documentDataHandler)
            : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            Attach(new BillingNoteVoidRules(bookService));
            Attach(new BillingNoteDeleteRules(bookService));
            Attach(new BillingNoteResetRules(bookService));
            Attach(new BillingNoteDebitAccountsReceivableRules(bookService));
            Attach(new BillingNoteDeposit(bookService));
            Attach(new BillingNoteReverseDeposit(bookService));
            Attach(new BillingNoteIncome(bookService));
            Attach(new BillingNoteVatIncome(bookService));
        }

        public override void Rerun(IDocumentModel<BillingNote, MongoDocument> document, DocumentTypes documentType)
        {
            // Notes without the compile flag are left untouched and are not saved.
            if (document.Current.IsComplieAccountingRule)
            {
                // Starting from an empty book keeps entries from earlier runs out of the
                // recompiled result.
                _bookService.BookOfAccount = new List<BookOfAccount>();
                // The original status is kept here because the Waiting branch overwrites it; it is
                // written back before saving.
                var stat = document.Current.Status;
                document.Current.RuleCompileStatus = RuleCompileStatus.Regenerating;
                // The delete flag is checked before the status, so a deleted note takes the delete
                // path whatever its status is.
                if (document.Current.IsDelete)
                {
                    _journalEntryLogic.RerunDeleteJournalEntry(document.Current.Id, documentType);
                }
                else if (stat == BillingNoteStatus.Waiting || stat == BillingNoteStatus.WaitingPayment || stat == BillingNoteStatus.Paid)
                {
                    document.Current.Status = BillingNoteStatus.Waiting;
                    // The current status is passed as previousStatus, which each rule requires
                    // to equal the note's status, so the rules fire against Waiting.
                    this.Complie(document.Current.CompanyId, document, CreateUpdateMode.Update, documentType, previousStatus: document.Current.StatusInt);
                    // The book filled by the rules is recompiled and handed to the await journal
                    // rerun.
                    _journalEntryLogic.RerunAwaitJournalEntry(document.Current.Id, _bookService.ReComplie(document), false);
                }
                else if (stat == BillingNoteStatus.Void)
                {
                    _journalEntryLogic.RerunVoidJournalEntry(document.Current.Id, DocumentTypes.BillingNote);
                }
                // Regenerating becomes Regenerate only if nothing changed the compile status
                // during the run; any other value set in the meantime is kept.
                document.Current.RuleCompileStatus =  document.Current.RuleCompileStatus == RuleCompileStatus.Regenerating ? RuleCompileStatus.Regenerate : document.Current.RuleCompileStatus;
                document.Current.Status = stat;
                // The note is saved with its restored status and updated compile status for every
                // flagged note, whichever branch ran.
                this._documentDataHandler.Save(CreateUpdateMode.Update, document.Current);
            }
        }
    }

}
