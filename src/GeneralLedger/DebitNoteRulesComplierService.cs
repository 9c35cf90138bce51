/*
 * Wires up the rule engines for debit notes and replays a note's ledger postings on demand. The
 * constructor passes shared services to the base class and attaches the void, delete, awaiting and
 * reset engines, all built on the same book service. Rerun clears the book service's collected
 * entries and marks the document as running. It then routes by deleted flag and status to the
 * matching journal-entry rerun. At the end it restores the original status, settles the compile
 * status, and saves the document.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.Interfaces;
using System;
using System.Collections.Generic;
using MongoDB.Driver;
using MongoDB.Bson;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;


namespace Dallanix.Logic.GeneralLedger
{
    public class DebitNoteRulesComplierService : RulesComplierService<DebitNote, Dallanix.Data.Models.Mongo.MongoDocument>
    {
        private JournalEntryLogic _journalEntryLogic;
        public DebitNoteRulesComplierService(JournalEntryLogic journalEntryLogic
                                        , ICurrentProfile currentProfile
                                        , IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler
                                        , IBookOfAccountService<DebitNote, Dallanix.Data.Models.Mongo.MongoDocument> bookService
                                        , IDataHandler<BankAccount> bankAccountHandler
                                        , IDocumentReferenceService documentReferenceService
                                        , IDocumentDataHandler<DebitNote> documentDataHandler) : base(currentProfile
                                                                    , systemChartOfAccountHandler
                                                                    , documentReferenceService
                                                                    , documentDataHandler
                                                                    , bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            // Every engine receives the same bookService instance the base class holds, so lines
            // they add are seen through _bookService.
            var debitnoteVoid = new DebitNoteVoidRules(bookService);
            var debitnoteDelete = new DebitNoteDeleteRules(bookService);
            var debitnoteAwaiting = new DebitNoteAwaiting(bookService);
            var debitnoteReset = new DebitNoteResetRules(bookService);
            Attach(debitnoteVoid);
            Attach(debitnoteDelete);
            Attach(debitnoteAwaiting);
            Attach(debitnoteReset);
        }

        public override void Rerun(IDocumentModel<DebitNote, Dallanix.Data.Models.Mongo.MongoDocument> document, DocumentTypes documentType)
        {
            // Clearing the entry list first keeps lines from an earlier compile out of this rerun.
            _bookService.BookOfAccount = new List<BookOfAccount>();
            // The status is saved here because the awaiting branch overwrites it and it must be
            // restored before saving.
            var previouseStatus = document.Current.Status;
            ((IGLDocument)document.Current).RuleCompileStatus = RuleCompileStatus.Running;
            // A deleted note only has its delete journal entry rerun, whatever its status.
            if (document.Current.IsDelete)
            {
                _journalEntryLogic.RerunDeleteJournalEntry(document.Current.Id, documentType);
            }
            else
            {
                switch (previouseStatus)
                {
                    case DebitNoteStatus.Awaiting:
                    case DebitNoteStatus.Approved:
                    case DebitNoteStatus.PartialPaid:
                    case DebitNoteStatus.Paid:
                        // Forcing Awaiting lets the awaiting engine's rules pass, since Approved
                        // would be rejected by them.
                        document.Current.Status = DebitNoteStatus.Awaiting;
                        // StatusInt is read after the change, so the previous status passed in
                        // equals the current Awaiting status.
                        Complie(document.Current.CompanyId, document, CreateUpdateMode.RULE_RERUN, documentType, document.Current.StatusInt);
                        // The entries just compiled are recompiled by the book service and handed
                        // on for the awaiting journal entry rerun.
                        _journalEntryLogic.RerunAwaitJournalEntry(document.Current.Id, _bookService.ReComplie(document));
                        break;
                    case DebitNoteStatus.Void:
                        // Void notes pass the DeleteDebitNote type, the same type the void rules
                        // give the book service.
                        _journalEntryLogic.RerunVoidJournalEntry(document.Current.Id, DocumentTypes.DeleteDebitNote);
                        break;
                    default:
                        // Other statuses book nothing, but the document is still saved below.
                        break;
                }
            }
            ((IGLDocument)document.Current).RuleCompileStatus = ((IGLDocument)document.Current).RuleCompileStatus == RuleCompileStatus.Running ? RuleCompileStatus.Completed : ((IGLDocument)document.Current).RuleCompileStatus;
            // The original status is restored before the save so the rerun does not change the
            // stored status.
            document.Current.Status = previouseStatus;
            ((IDataHandler<DebitNote>)_documentDataHandler).Save(CreateUpdateMode.RULE_RERUN, document.Current);
        }
    }
}
