/*
 * Packages the two supplier-invoice ledger rules as compiler services. Each class forwards the
 * profile, chart-of-account handler, document reference service, document data handler and book
 * service to RulesComplierService, then attaches one rule. The first class attaches the no-refund
 * VAT posting and the second attaches the reset that voids it. Each rule receives the same book
 * service instance that its base class receives.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic.GeneralLedger
{
    public class ExpenseSupplierInvoiceRule : RulesComplierService<ExpenseList, MongoDocument>, IExternalRuleComplierService<ExpenseList, MongoDocument>
    {
        private JournalEntryLogic _journalEntryLogic;
        public ExpenseSupplierInvoiceRule(
        JournalEntryLogic journalEntryLogic,
        ICurrentProfile currentProfile,
        IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
        IBookOfAccountService<ExpenseList, MongoDocument> bookService,
        IDataHandler<BankAccount> bankAccountHandler,
        IContactService contactService,
        IDocumentReferenceService documentReferenceService,
        IDocumentDataHandler<ExpenseList> documentDataHandler) : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            // ExpenseNoRefundRules also takes the current profile, because it posts only when the
            // company is VAT registered.
            Attach(new ExpenseNoRefundRules(bookService, currentProfile));
        }
    }

    public class ExpenseSupplierInvoiceResetNoRefundRule : RulesComplierService<ExpenseList, MongoDocument>, IExternalRuleComplierService<ExpenseList, MongoDocument>, IExpenseSupplierInvoiceResetNoRefundRule
    {
        private JournalEntryLogic _journalEntryLogic;
        public ExpenseSupplierInvoiceResetNoRefundRule(
        JournalEntryLogic journalEntryLogic,
        ICurrentProfile currentProfile,
        IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
        IBookOfAccountService<ExpenseList, MongoDocument> bookService,
        IDataHandler<BankAccount> bankAccountHandler,
        IContactService contactService,
        IDocumentReferenceService documentReferenceService,
        IDocumentDataHandler<ExpenseList> documentDataHandler) : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;
            // The reset rule needs only the book service, since it voids entries by expense id
            // rather than posting amounts.
            Attach(new ExpenseResetNoRefundRules(bookService));
        }
    }
}
