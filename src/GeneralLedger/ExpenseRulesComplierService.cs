/*
 * Registers the expense posting rules on a shared book service and rebuilds an expense document's
 * journal entries from its current state. The constructor gives every rule object the same book
 * service and attaches them, along with an external supplier-invoice rule complier. Rerun clears
 * the book and temporarily sets the status each posting pass expects. It then compiles the rules,
 * uses ReComplie to turn the collected entries into a journal entry, and hands that entry to the
 * journal logic. Finally it restores the original status and saves the document.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using System.Collections.Generic;
namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// Expense-specific rule complier; the base class receives the profile, chart-of-accounts,
    /// reference, document and book services.
    /// </summary>
    public class ExpenseRulesComplierService : RulesComplierService<Data.ExpenseList, Data.Models.Mongo.MongoDocument>
    {
        IJournalLogic _journalEntryLogic;
        /// <summary>
        /// Kept as well as attached, because Rerun calls it directly for the supplier-invoice pass.
        /// </summary>
        IExternalRuleComplierService<Data.ExpenseList, Data.Models.Mongo.MongoDocument> _expenseSupplierInvoiceRule;
        public ExpenseRulesComplierService(
            IJournalLogic journalEntryLogic,
            ICurrentProfile currentProfile,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            IBookOfAccountService<Data.ExpenseList, Data.Models.Mongo.MongoDocument> bookService,
            IDataHandler<BankAccount> bankAccountHandler,
            IContactService contactService,
            IDocumentReferenceService documentReferenceService,
            IDocumentDataHandler<Data.ExpenseList> documentDataHandler,
            IExternalRuleComplierService<Data.ExpenseList, Data.Models.Mongo.MongoDocument> expenseSupplierInvoiceRule,
                IDataHandler<Data.Models.PettyCash> pettyCashHandler,
                IDataHandler<Data.Models.Cheque> dataHandlerCheque,
                IDataHandler<Data.Models.CreditCard> dataHandlerCreditCard,
                IDataHandler<Data.Models.OtherChannels> dataHandlerOtherChannel
                )
            : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            // Every rule gets the same bookService instance, so all of them add entries to the one
            // list that Rerun resets and reads back.
            Attach(new ExpenseVoidRules(bookService));
            Attach(new ExpenseDeleteRules(bookService));
            Attach(new ExpenseResetPaymentRules(bookService));
            Attach(new ExpenseResetToApprovePaymentRules(bookService));
            Attach(new ExpenseResetRules(bookService));
            Attach(new ExpenseDebitRules(bookService, currentProfile));
            Attach(new ExpenseCreditRules(bookService));
            Attach(new ExpenseDebitPayableRules(bookService));
            Attach(new ExpensePaidCashRules(bookService, contactService));
            Attach(new ExpensePaidChequeRules(bookService, contactService, bankAccountHandler, dataHandlerCheque));
            Attach(new ExpensePaidTransferRules(bookService, contactService, bankAccountHandler));
            Attach(new ExpensePaidCreditCardRules(bookService, contactService, dataHandlerCreditCard));
            Attach(new ExpensePaidPettyCashRules(bookService, contactService, pettyCashHandler));
            Attach(new ExpensePaidOtherChannelRules(bookService, contactService, dataHandlerOtherChannel));
            Attach(new ExpenseRemaingCollectRules(bookService));
            AttachExternalRuleComplier(expenseSupplierInvoiceRule);
            this._expenseSupplierInvoiceRule = expenseSupplierInvoiceRule;
        }

        public override void Rerun(Data.Models.DocumentModels.IDocumentModel<Data.ExpenseList, Data.Models.Mongo.MongoDocument> document, DocumentTypes documentType)
        {
            // Starts from an empty entry list so that ReComplie sees only entries produced during
            // this rerun.
            _bookService.BookOfAccount = new List<BookOfAccount>();
            var currentStatus = document.Current.Status;
            // InProgress marks the run; a rule may replace it, as the cash rule sets Error, and
            // the final step keeps such a value.
            document.Current.RuleCompileStatus = RuleCompileStatus.InProgress;
            // Deletion is checked before status, so a deleted document of any status only has its
            // delete entry rerun.
            if (document.Current.IsDelete)
            {
                _journalEntryLogic.RerunDeleteJournalEntry(document.Current.Id, documentType);
            }
            else if (currentStatus == ExpenseStatus.WaitingForPayment || currentStatus == ExpenseStatus.SpecialWaitingForPayment || currentStatus == ExpenseStatus.Draft)
            {
                // Draft and special waiting statuses are posted as WaitingForPayment so the
                // waiting-for-payment rules match; the real status is restored at the end.
                document.Current.Status = ExpenseStatus.WaitingForPayment;
                Complie(document.Current.CompanyId, document, CreateUpdateMode.None, documentType, document.Current.StatusInt);
                var awaitJournalEntry = _bookService.ReComplie(document);

                // The last argument tells the journal logic whether a supplier invoice is being
                // sent, and the returned id links the supplier-invoice entry below to this await
                // entry.
                var awaitJournalId = _journalEntryLogic.RerunAwaitJournalEntry(document.Current.Id, awaitJournalEntry, document.Current.SupplierInvoiceStatus == SupplierInvoiceStatus.Sending);

                // Cleared again so that the supplier-invoice entry does not include the await
                // entries.
                _bookService.BookOfAccount = new List<BookOfAccount>();
                if (document.Current.SupplierInvoiceStatus == SupplierInvoiceStatus.Sending)
                {
                    _expenseSupplierInvoiceRule.Complie(document.Current.CompanyId, document, CreateUpdateMode.None, documentType, document.Current.StatusInt);
                    var incomeSupplierJournalEntry = _bookService.ReComplie(document);
                    _journalEntryLogic.RerunSupplierInvoiceJournalEntry(document.Current.Id, awaitJournalId, incomeSupplierJournalEntry, false);
                }
            }
            else if (currentStatus == ExpenseStatus.Paid || currentStatus == ExpenseStatus.UnClear)
            {
                // Paid and UnClear documents are rebuilt in two passes: first as waiting for
                // payment for the await entry, then as paid for the payment entry.
                document.Current.Status = ExpenseStatus.WaitingForPayment;
                Complie(document.Current.CompanyId, document, CreateUpdateMode.None, documentType, document.Current.StatusInt);
                var awaitJournalEntry = _bookService.ReComplie(document);
                _bookService.BookOfAccount = new List<BookOfAccount>();
                document.Current.Status = ExpenseStatus.Paid;
                // 1 is passed as the previous status, so the greater-than StatusInt check in
                // ExpenseDebitPayableRules is made against 1 rather than the document's own value.
                Complie(document.Current.CompanyId, document, CreateUpdateMode.None, documentType, 1);
                var paidJournalEntry = _bookService.ReComplie(document);
                if (document.Current.SupplierInvoiceStatus == SupplierInvoiceStatus.Sending)
                {
                    // The supplier-invoice pass gets its own cleared list; without that pass,
                    // RerunPaidJournalEntry receives null in its place.
                    _bookService.BookOfAccount = new List<BookOfAccount>();
                    _expenseSupplierInvoiceRule.Complie(document.Current.CompanyId, document, CreateUpdateMode.None, documentType, document.Current.StatusInt);
                    var supplierInvoiceJournalEntry = _bookService.ReComplie(document);
                    _journalEntryLogic.RerunPaidJournalEntry(document.Current.Id, awaitJournalEntry, paidJournalEntry, supplierInvoiceJournalEntry);


                }
                else
                {
                    _journalEntryLogic.RerunPaidJournalEntry(document.Current.Id, awaitJournalEntry, paidJournalEntry, null);
                }

            }
            else if (currentStatus == ExpenseStatus.Void)
            {
                // Void documents only have their void entry rerun; a status that matches no branch
                // is saved without any posting.
                _journalEntryLogic.RerunVoidJournalEntry(document.Current.Id, documentType);
            }

            // InProgress becomes Rerun, while any other value set during the run, such as Error,
            // is kept.
            document.Current.RuleCompileStatus = document.Current.RuleCompileStatus == RuleCompileStatus.InProgress ? RuleCompileStatus.Rerun : document.Current.RuleCompileStatus;
            // The original status is put back before saving, undoing the temporary changes made
            // above.
            document.Current.Status = currentStatus;
            _documentDataHandler.Save(CreateUpdateMode.None, document.Current);
        }
    }
}
