/*
 * Compiles credit notes into general-ledger entries. The service attaches a set of rule objects to
 * its base compiler, and every rule gets the same book service. The awaiting and paid-cash rules
 * below test the note's fields and, when all tests pass, add debit and credit lines to that shared
 * book. Rerun replays a saved note: it empties the book, compiles the note under the status each
 * journal entry needs, builds entries through ReComplie and hands them to the journal entry logic.
 * It then restores the status and saves the note.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger
{
    public class CreditNoteRulesComplierService : RulesComplierService<CreditNote, MongoDocument>
    {
        private JournalEntryLogic _journalEntryLogic;
        public CreditNoteRulesComplierService(JournalEntryLogic journalEntryLogic,
                                            ICurrentProfile currentProfile,
                                            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
                                            IBookOfAccountService<CreditNote, MongoDocument> bookService,
                                            IDataHandler<BankAccount> bankAccountHandler,
                                            IContactService contactService,
                                            IDocumentReferenceService documentReferenceService,
                                            IDocumentDataHandler<CreditNote> documentDataHandler,
                                            IDataHandler<Data.Models.PettyCash> dataHandlerPettyCash,
                                            IDataHandler<Data.Models.OtherChannels> dataHandlerOtherChannel)
                        : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;

            // Each rule receives the same bookService instance the base class gets. So
            // GLdocumentType, DocumentDate and the lines set by one rule all land on one shared
            // book.
            Attach(new CreditNoteVoidRules(bookService));
            Attach(new CreditNotResetRefundedRules(bookService));
            Attach(new CreditNoteDeleteRules(bookService));
            Attach(new CreditNotResetRules(bookService));
            Attach(new CreditNoteAwaitingRules(bookService));
            Attach(new CreditNotePaidCashRules(bookService, contactService));
            Attach(new CreditNotePaidChequeRules(bookService, bankAccountHandler, contactService));
            Attach(new CreditNotePaidTransferRules(bookService, bankAccountHandler, contactService));
            Attach(new CreditNotePaidPettyCashRules(bookService, contactService, dataHandlerPettyCash));
            Attach(new CreditNotePaidOtherChannelRules(bookService, contactService, dataHandlerOtherChannel));
            Attach(new CreditNotePaidCreditCardRules(bookService, contactService));
            Attach(new CreditNoteRemaingCollectRules(bookService));             
        }

        /// <summary>
        /// Rebuilds the journal entries of a note that is already saved, choosing the replay by
        /// delete flag and status. The note is always saved at the end.
        /// </summary>
        public override void Rerun(IDocumentModel<CreditNote, MongoDocument> document, DocumentTypes documentType)
        {
            // Starting from an empty book keeps lines from an earlier compile on this shared
            // service out of the rebuilt entries.
            _bookService.BookOfAccount = new List<BookOfAccount>();
            // The real status is saved here because the branches below overwrite Status while they
            // compile.
            var currentStatus = document.Current.Status;
            document.Current.RuleCompileStatus = RuleCompileStatus.Rerun;
            if (document.Current.IsDelete)
            {
                _journalEntryLogic.RerunDeleteJournalEntry(document.Current.Id, documentType);          
            }
            else
            {
                switch (currentStatus)
                {
                    // These five statuses are replayed the same way. The note is compiled as a
                    // Draft, and the resulting book becomes the awaiting journal entry.
                    case CreditNoteStatus.Draft:
                    case CreditNoteStatus.Awaiting:
                    case CreditNoteStatus.Complete:
                    case CreditNoteStatus.Approved:
                    case CreditNoteStatus.Processing:
                        {
                            document.Current.Status = CreditNoteStatus.Draft;
                            Complie(document.Current.CompanyId, document, CreateUpdateMode.ALL, documentType, document.Current.StatusInt);
                            var dbJournalEntry = _bookService.ReComplie(document);
                            _journalEntryLogic.RerunAwaitJournalEntry(document.Current.Id,dbJournalEntry);
                        }
                        break;
                    // A paid note needs two entries: the issue entry, rebuilt as a Draft, and the
                    // payment entry, rebuilt as Paid. Both go to RerunPaidJournalEntry together.
                    case CreditNoteStatus.Paid:
                        {
                            // pre JE
                            document.Current.Status = CreditNoteStatus.Draft;
                            Complie(document.Current.CompanyId, document, CreateUpdateMode.ALL, documentType, document.Current.StatusInt);
                            var preJE = _bookService.ReComplie(document);

                            // post JE
                            _bookService.BookOfAccount = new List<BookOfAccount>();
                            document.Current.Status = CreditNoteStatus.Paid;
                            // Draft is passed as the previous status, so this compile sees a move
                            // from Draft to Paid rather than from Paid to Paid.
                            Complie(document.Current.CompanyId, document, CreateUpdateMode.ALL, documentType, (int)CreditNoteStatus.Draft);
                            var postJE = _bookService.ReComplie(document);

                            _journalEntryLogic.RerunPaidJournalEntry(document.Current.Id, preJE, postJE);
                        }
                        break;
                    // A voided note is not recompiled. Its entry is replayed from the note's Id
                    // and document type alone.
                    case CreditNoteStatus.Void:
                        {
                            _journalEntryLogic.RerunVoidJournalEntry(document.Current.Id, documentType);
                        }
                        break;

                }


            }
            // The result ends as OK unless a rule moved RuleCompileStatus off Rerun during the
            // replay, in which case that value is kept. Statuses with no case above, such as
            // CarryForward, also end as OK.
            document.Current.RuleCompileStatus = (document.Current.RuleCompileStatus == RuleCompileStatus.Rerun) ? RuleCompileStatus.OK : document.Current.RuleCompileStatus;
            // Restores the saved status so the note is stored under its real status, not the Draft
            // or Paid set for the compiles.
            document.Current.Status = currentStatus;
            _documentDataHandler.Save(CreateUpdateMode.ALL,document.Current);
        }


    }
    /// <summary>
    /// Books the issue of a credit note: it debits the returned amounts and the VAT and credits
    /// accounts receivable with the grand total. The fixed rules exclude deleted notes and the
    /// Void, Awaiting, Complete, Paid and CarryForward statuses.
    /// </summary>
    public class CreditNoteAwaitingRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        private List<Rule> rules;
        public CreditNoteAwaitingRules(IBookOfAccountService<CreditNote, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>() {
               new Rule("Current.Status", System.Linq.Expressions.ExpressionType.NotEqual, ((int)CreditNoteStatus.Void).ToString()),
                 new Rule("Current.Status", System.Linq.Expressions.ExpressionType.NotEqual, ((int)CreditNoteStatus.Awaiting).ToString()),
                 new Rule("Current.Status", System.Linq.Expressions.ExpressionType.NotEqual, ((int)CreditNoteStatus.Complete).ToString()),
              new Rule("Current.Status", System.Linq.Expressions.ExpressionType.NotEqual, ((int)CreditNoteStatus.Paid).ToString()),
              new Rule("Current.Status", System.Linq.Expressions.ExpressionType.NotEqual, ((int)CreditNoteStatus.CarryForward).ToString()),
                new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
             };
        }

        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            // The previous-status rule is added to a per-call copy, so only this call's previous
            // status must equal the current status.
            var compileRules = new List<Rule>(rules) { new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, previouseStatus.ToString()) };

            // The rules pass only when the status did not change in this call and is none of the
            // excluded five. For example, previous Draft with current Draft passes, but previous
            // Draft with current Approved does not.
            if (RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(compileRules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.CreditNote;
                _bookService.DocumentDate = document.Current.PublishedOn;
                // Enum.Parse accepts a member name or number held in IssueReasonCode. It throws if
                // the code is null or matches no member.
                var reason = (IssueReasonCreditNote)Enum.Parse(typeof(IssueReasonCreditNote), document.CurrentJson.IssueReasonCode);
                // For these two reasons the whole pre-VAT amount becomes one debit, whatever the
                // product types or stock flags.
                if (reason == IssueReasonCreditNote.ReduceAmountN381 || reason == IssueReasonCreditNote.RecalculationN384)
                {
                    decimal resultTotalWithOutVat = documentSummary.DocumentProducItemSummary.Sum(s => s.TotalWithOutVat);
                    _bookService.AddDebit(document, _systemChartOfAccounts[154], resultTotalWithOutVat.ToRounding(2));
                }
                else
                {
                    // Product with Stock
                    decimal resultTotalWithStock = documentSummary.DocumentProducItemSummary
                                                    .Where(p => p.ProductItem.returnStock && p.ProductItem.Type == ProductTypes.Product)
                                                    .Sum(s => s.TotalWithOutVat);

                    // This filter is the exact complement of the one above, so each item lands in
                    // exactly one total. For example, a returned stock product of 600 and a
                    // service of 400 give 600 and 400.
                    decimal resultTotalWithOutProduct = documentSummary.DocumentProducItemSummary
                                                    .Where(p => (p.ProductItem.returnStock == false && p.ProductItem.Type == ProductTypes.Product) || p.ProductItem.Type != ProductTypes.Product)
                                                    .Sum(s => s.TotalWithOutVat);


                    // A zero total adds no line, so a note with only services posts nothing to
                    // inventory.
                    if (resultTotalWithStock != decimal.Zero)
                    {
                        _bookService.AddDebit(document, _systemChartOfAccounts[MasterChartOfAccountIds.InventoryStock], resultTotalWithStock.ToRounding(2));
                    }

                    if(resultTotalWithOutProduct != decimal.Zero)
                    {
                        _bookService.AddDebit(document, _systemChartOfAccounts[145], resultTotalWithOutProduct.ToRounding(2));
                    }
                    
                }

                // VAT and the receivable are posted for every reason, and each amount is rounded
                // on its own by ToRounding(2).
                _bookService.AddDebit(document, _systemChartOfAccounts[104], documentSummary.VatRateValue.ToRounding(2));
                _bookService.AddCredit(document, _systemChartOfAccounts[MasterChartOfAccountIds.AccountReceivable], documentSummary.GrandTotal.ToRounding(2));
            }



        }
    }

    /// <summary>
    /// Books the payment of a credit note that is Paid, has a MethodPayment.Value equal to 1 and is
    /// not deleted. It debits accounts receivable with the grand total and credits the collected
    /// amount, splitting off any withholding.
    /// </summary>
    public class CreditNotePaidCashRules : IRuleEngine<CreditNote, MongoDocument>
    {
        private IBookOfAccountService<CreditNote, MongoDocument> _bookService;
        private IContactService _contactService;
        private List<Rule> rules;
        public CreditNotePaidCashRules(IBookOfAccountService<CreditNote, MongoDocument> bookService, IContactService contactService)
        {
            _bookService = bookService;
            _contactService = contactService;
            rules = new List<Rule>() {
               new Rule("Current.Status", System.Linq.Expressions.ExpressionType.Equal, ((int)CreditNoteStatus.Paid).ToString()),
               new Rule("Current.MethodPayment.Value", System.Linq.Expressions.ExpressionType.Equal, 1.ToString()),
               new Rule("Current.IsDelete", System.Linq.Expressions.ExpressionType.Equal, "false")
             };
        }

        public void Compile(IDocumentModel<CreditNote, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            if (RuleEngine.CompileRule<IDocumentModel<CreditNote, MongoDocument>>(rules).All(rule => rule(document)))
            {
                _bookService.GLdocumentType = DocumentTypes.CreditNotePayment;
                // The explicit cast fails when DatePayment is null, so a paid note reaching this
                // rule needs a payment date.
                _bookService.DocumentDate = (DateTime)document.Current.DatePayment;
                _bookService.AddDebit(document, _systemChartOfAccounts[MasterChartOfAccountIds.AccountReceivable], documentSummary.GrandTotal);

                // Withholding only adds a line. For example, a grand total of 1,070 with 30
                // withheld and 1,040 collected gives a 1,070 debit against credits of 30 and
                // 1,040.
                if (document.Current.PaymentWithHeld > 0)
                {
                    // The contact is fetched only when something is withheld, since its group
                    // picks the account.
                    var contact = _contactService.GetContactById(document.Current.ContactId);
                    // A Customer (juristic) contact's withholding is credited to 121 and any other
                    // group's to 122, as the withholding tax rules book it.
                    if (contact.ContactGroup != ContactGroups.Customer)
                    {
                        _bookService.AddCredit(document, _systemChartOfAccounts[122], document.Current.PaymentWithHeld.ToRounding(2));
                    }
                    else
                    {
                        _bookService.AddCredit(document, _systemChartOfAccounts[121], document.Current.PaymentWithHeld.ToRounding(2));
                    }

                    _bookService.AddCredit(document, _systemChartOfAccounts[100], document.Current.Collected.ToRounding(2));
                }
                else
                {
                    _bookService.AddCredit(document, _systemChartOfAccounts[100], document.Current.Collected.ToRounding(2));
                }
            }
        }
    }
}
