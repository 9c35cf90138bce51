/*
 * Builds the compiler for the TPA entry of a batch tax filing. It sets the purchase VAT flag on
 * the book service to false and attaches the debit and credit rules. Both rules share that book
 * service. Because it implements IExternalRuleComplierService, BatchTaxFilingRule can receive it
 * and attach it as an external compiler.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.Service;
using Dallanix.Logic.Interfaces;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Services;
using Dallanix.Logic.GeneralLedger.Interfaces;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class BatchTaxFilingHistoryRule : RulesComplierService<BatchTaxFiling, MongoDocument>, IExternalRuleComplierService<BatchTaxFiling, MongoDocument>
    {
        private JournalEntryLogic _journalEntryLogic;
        public BatchTaxFilingHistoryRule(JournalEntryLogic journalEntryLogic,
                                ICurrentProfile currentProfile,
                                IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
                                IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService,
                                IDocumentReferenceService documentReferenceService,
                                IDocumentDataHandler<BatchTaxFiling> documentDataHandler)
            : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _journalEntryLogic = journalEntryLogic;

            // The flag is set once, during construction, on the book service instance that the
            // attached rules share. BatchTaxFilingResetPaymentRules sets the same flag to true
            // when it voids a payment.
            bookService.IsPurchaseVATExtra = false;
            // This rule takes ICurrentProfile, while the credit rule needs only the book service.
            Attach(new BatchTaxFilingHistoryDebitRules(bookService, currentProfile));
            Attach(new BatchTaxFilingHistoryCreditRules(bookService));
        }
    }
}
