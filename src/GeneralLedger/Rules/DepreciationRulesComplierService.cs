/*
 * Posts depreciation to the ledger by running one month rule per fiscal month. The constructor
 * attaches twelve DepreciationMonthRule compilers, with month indexes 0 to 11. Notify asks the
 * fiscal year logic for the document's fiscal-year months and runs the attached rule at each
 * month's position. It gathers their journal entries and saves them by year-month, first as adds
 * and then as updates. It then stores the compile status on the document. Complie does nothing, so
 * all work goes through Notify.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class DepreciationRulesComplierService : RulesComplierService<Depreciation, MongoDocument>
    {
        private IFiscalYearLogic _fiscalYearLogic;
        /// <summary>
        /// These lists are cleared at the start of each Notify run that goes ahead. Afterwards they
        /// hold the combined entries of all month rules from that run.
        /// </summary>
        public List<JournalEntry> jvListCreate = new List<JournalEntry>();
        public List<JournalEntry> jvListUpdate = new List<JournalEntry>();

        public DepreciationRulesComplierService(
            ICurrentProfile currentProfile,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            IBookOfAccountService<Depreciation, MongoDocument> bookService,
            IDocumentReferenceService documentReferenceService,
            IDocumentDataHandler<Depreciation> documentDataHandler,
            IDepreciationCalculatorService depreciationCalculatorService,
            IFiscalYearLogic fiscalYearLogic,
            IDataHandler<ExpenseCategory> dataHandlerExpenseCategory
        ) : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            this._fiscalYearLogic = fiscalYearLogic;

            // Each month rule gets its index p, so rule p sits at position p in
            // _externalRuleCompliers, where Notify looks it up.
            for (int p = 0; p < 12; p++)
            {
                AttachExternalRuleComplier(new DepreciationMonthRule(currentProfile, systemChartOfAccountHandler, bookService, documentReferenceService, documentDataHandler, depreciationCalculatorService, fiscalYearLogic, dataHandlerExpenseCategory, p));
            }
        }

        public override void Complie(long companyId, IDocumentModel<Depreciation, MongoDocument> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus)
        {
        }

        public override void Notify(IDocumentModel<Depreciation, MongoDocument> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus)
        {
            // An UnReported document is skipped entirely: nothing is posted, and its status and
            // the shared lists stay unchanged.
            if (document.Current.RuleCompileStatus != RuleCompileStatus.UnReported)
            {
                try
                {
                    // InProccess is set before the month rules run, so the check after them can
                    // tell whether the status was changed while they ran.
                    document.Current.RuleCompileStatus = RuleCompileStatus.InProccess;
                    jvListCreate = new List<JournalEntry>();
                    jvListUpdate = new List<JournalEntry>();
                    // The same fiscal year is passed as both start and end, so the list covers
                    // that one year's months.
                    List<BeginDateEndDateMonth> months = _fiscalYearLogic.GetMonthsInFiscalYears(_currentProfile.Company.Id, document.Current.FiscalYear, document.Current.FiscalYear);
                    for (var p = 0; p < months.Count; p++)
                    {
                        // The month at position p is handled by the rule attached with index p.
                        // Each rule also receives the whole month list.
                        var rule = _externalRuleCompliers[p] as DepreciationMonthRule;
                        rule.monthList = months;
                        rule.Notify(document, mode, documentType, previousStatus);
                        jvListCreate.AddRange(rule.jvListCreate);
                        jvListUpdate.AddRange(rule.jvListUpdate);
                    }

                    // Each batch is saved only when it holds entries, so a run that yields nothing
                    // makes no save calls.
                    if ((jvListCreate.Count > 0) || (jvListUpdate.Count > 0))
                    {
                        if (jvListCreate.Count > 0) { _bookService.SaveByYearMonth(jvListCreate, CreateUpdateMode.Add); }
                        if (jvListUpdate.Count > 0) { _bookService.SaveByYearMonth(jvListUpdate, CreateUpdateMode.Update); }
                    }

                    // Success is written only if the status is still InProccess. Any other value
                    // set during the month rules is kept as it is.
                    document.Current.RuleCompileStatus = document.Current.RuleCompileStatus == RuleCompileStatus.InProccess ? RuleCompileStatus.Success : document.Current.RuleCompileStatus;
                    _documentDataHandler.Save(CreateUpdateMode.Update, document.Current);
                    _document = document;
                }
                catch (Exception exception)
                {
                    // An exception from any step is logged with the company id, and the document
                    // is saved as Failed instead.
                    Logger.Write("Accounting Rule Error, CompayId :" + _currentProfile.Company.Id + " " + exception);
                    document.Current.RuleCompileStatus = RuleCompileStatus.Failed;
                    _documentDataHandler.Save(CreateUpdateMode.Update, document.Current);
                    _document = document;
                }
            }
        }
    }
}
