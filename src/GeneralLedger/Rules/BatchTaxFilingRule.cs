/*
 * Builds the main ledger compiler for batch tax filings. A deleted filing is handled by the delete
 * rule. An undeleted filing gets the IO debit and credit lines, and the injected history compiler
 * is attached to add the TPA entry.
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
    public class BatchTaxFilingRule : RulesComplierService<BatchTaxFiling, MongoDocument>
    {
        public BatchTaxFilingRule(ICurrentProfile currentProfile,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            IBookOfAccountService<BatchTaxFiling, MongoDocument> bookService,
            IDocumentReferenceService documentReferenceService,
            IDocumentDataHandler<BatchTaxFiling> documentDataHandler,
            IExternalRuleComplierService<BatchTaxFiling, MongoDocument> batchTaxFilingHistoryRule,
            BatchTaxFilingPaidRule batchTaxFilingPaidRule
            )
            : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            // The delete rule requires IsDelete to be true, while the next two require false. So,
            // for any one document, either the delete rule runs or the IO posting rules run, never
            // both.
            Attach(new BatchTaxFilingDeleteRules(bookService));
            Attach(new BatchTaxFilingDebitRules(bookService));
            Attach(new BatchTaxFilingCreditRules(bookService));
            // The history compiler is attached through the external path rather than Attach, and
            // it brings its own debit and credit rules.
            AttachExternalRuleComplier(batchTaxFilingHistoryRule);
        }
    }
}
