/*
 * Builds the general-ledger entries for one month of a depreciation document. Notify guards
 * against reruns, resets the book service and calls Complie. Complie asks the calculator for that
 * month's per-line depreciation, loads the company's chart-of-account mappings into three
 * dictionaries, and hands each attached rule its own dictionary. The rules write debits and
 * credits into the shared book service, and Notify then turns any book entries into journal
 * entries to create and to update. The monthList field must be filled before Notify runs, because
 * the entry at _monthIndex sets both the amounts and the document date.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.GeneralLedger.Models;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.GeneralLedger.Rules
{
    public class DepreciationMonthRule : RulesComplierService<Depreciation, MongoDocument>, IExternalRuleComplierService<Depreciation, MongoDocument>
    {
        /// <summary>
        /// Selects which entry of monthList this instance posts for; it is fixed at construction.
        /// </summary>
        private int _monthIndex;
        private IDepreciationCalculatorService _depreciationCalculatorService;

        /// <summary>
        /// Results of the last Notify call. They are reset to empty on each call and filled only
        /// when PrepareCreateUpdate runs.
        /// </summary>
        public List<JournalEntry> jvListCreate = new List<JournalEntry>();
        public List<JournalEntry> jvListUpdate = new List<JournalEntry>();
        public List<BeginDateEndDateMonth> monthList = new List<BeginDateEndDateMonth>();
        protected IDictionary<int, long> systemChartCreditDictionary;
        protected IDictionary<int, long> depreciationChartOfAccount;
        protected IDictionary<int, long> accumulatedDepreciationChartOfAccount;
        private IDataHandler<ExpenseCategory> _dataHandlerExpenseCategory;
        public DepreciationMonthRule(
            ICurrentProfile currentProfile,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            IBookOfAccountService<Depreciation, MongoDocument> bookService,
            IDocumentReferenceService documentReferenceService,
            IDocumentDataHandler<Depreciation> documentDataHandler,
            IDepreciationCalculatorService depreciationCalculatorService,
            IFiscalYearLogic fiscalYearLogic,
            IDataHandler<ExpenseCategory> dataHandlerExpenseCategory,
            int monthIndex
            ) : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _monthIndex = monthIndex;
            _dataHandlerExpenseCategory = dataHandlerExpenseCategory;
            _depreciationCalculatorService = depreciationCalculatorService;
            // All four rules share the same book service, so their debits and credits land in one
            // book.
            this.Attach(new DepreciationDebitRules(bookService));
            this.Attach(new DepreciationCreditRules(bookService));
            this.Attach(new DepreciationCustomCategoryDebitRules(bookService));
            this.Attach(new DepreciationCustomCategoryCreditRules(bookService));
        }

        public override void Complie(long companyId, IDocumentModel<Depreciation, MongoDocument> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus)
        {
            var documentModel = new DocumentModel<IDocument, MongoDocument>();
            documentModel.Current = document.Current;
            documentModel.CurrentJson = document.CurrentJson;

            // Each per-month detail becomes a ProductItem carrying the category, system code and
            // debit id, with Total set to that month's amount. This is the shape the rule classes
            // group and sum.
            var summary = _depreciationCalculatorService.CalculateDepreciationDetailsSummaryInMonth(document.Current, monthList, _monthIndex)
                .Select(s => new DocumentProducItemSummary(new ProductItem
                {
                    ExpenseCategoryId = s.DepreciationDetail.ExpenseCategoryId,
                    ExpenseSystemCode = s.DepreciationDetail.ExpenseSystemCode,
                    ExpenseDebitId = s.DepreciationDetail.ExpenseDebitId,
                    Total = s.MonthDepreciationAmount
                }))
                .ToList();

            var docuementSummary = new DocumentSummary()
            {
                DocumentProducItemSummary = summary
            };
            _bookService.BusinessDocumentType = documentType;
            // Entries are dated at the end of the chosen month.
            _bookService.DocumentDate = monthList[_monthIndex].EndDate;
            _bookService.GLdocumentType = DocumentTypes.Depreciation;

            // For a deleted document the dictionaries are not reloaded. The rules reject deleted
            // documents before any lookup, so no dictionary is read in that case.
            if (!document.Current.IsDelete)
            {
                var systemChartOfAccountIds = new List<SystemChartOfAccount>();

                var systemChartsOfAccount = new List<int>() { 4012, 4045, 4043, 4013, 4046, 4044 };
                var systemCode = (int)ChartOfAccountId.CodeExpensesAccountStart;
                // Loads this company's system charts whose code is below the start of the expense
                // range, plus the codes in the listed set.
                systemChartOfAccountIds = _systemChartOfAccountHandler.FindList(c => c.CompanyId == companyId && (c.SystemCode < systemCode || systemChartsOfAccount.Contains(c.SystemCode)))
                    .ToList();

                systemChartDictionary = systemChartOfAccountIds
                      .ToDictionary(x => x.SystemCode, x => x.ChartOfAccountId);

                // The indexer throws KeyNotFoundException if the company has no chart for the
                // AdjustRounding code.
                _bookService.AdjustRoundingChartId = systemChartDictionary[(int)ChartOfAccountId.AdjustRounding];

                // Only charts that have a credit account enter this dictionary, which feeds
                // DepreciationCreditRules.
                systemChartCreditDictionary = systemChartOfAccountIds.Where(c => c.ChartOfAccountIdCredit.HasValue).ToDictionary(x => x.SystemCode, x => x.ChartOfAccountIdCredit.Value);

                //Custom category

                var expenseCategory = _dataHandlerExpenseCategory.FindList(c => !c.IsDelete && !c.IsShare && c.IsGLSystem && !c.SystemCode.HasValue && c.ChartOfAccountId.HasValue
                                                                        && c.CompanyExpenseCategory.Select(s => s.CompanyId).Contains(companyId), c => c.CompanyExpenseCategory).ToList();

                // Both dictionaries are keyed by expense category id, which matches the lookup in
                // the custom category rules.
                depreciationChartOfAccount = expenseCategory.Where(c => c.DepreciationChartOfAccountId.HasValue).ToDictionary(x => (int)x.Id, x => x.DepreciationChartOfAccountId.Value);
                accumulatedDepreciationChartOfAccount = expenseCategory.Where(c => c.AccumulatedDepreciationChartOfAccountId.HasValue).ToDictionary(x => (int)x.Id, x => x.AccumulatedDepreciationChartOfAccountId.Value);
            }

            // Rules are dispatched by type so each one receives its own dictionary. A rule of any
            // other type is not compiled.
            foreach (var rule in _rules)
            {
                if (rule is DepreciationDebitRules)
                {
                    rule.Compile(document, systemChartDictionary, mode, docuementSummary, previousStatus);
                }
                else if (rule is DepreciationCreditRules)
                {
                    rule.Compile(document, systemChartCreditDictionary, mode, docuementSummary, previousStatus);
                }
                else if (rule is DepreciationCustomCategoryDebitRules)
                {
                    rule.Compile(document, depreciationChartOfAccount, mode, docuementSummary, previousStatus);
                }
                else if (rule is DepreciationCustomCategoryCreditRules)
                {
                    rule.Compile(document, accumulatedDepreciationChartOfAccount, mode, docuementSummary, previousStatus);
                }
            }
        }

        public override void Notify(IDocumentModel<Depreciation, MongoDocument> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus)
        {
            // Documents that are already completed, or that RerunAwait holds back, leave with
            // empty journal lists and no posting.
            if (((IGLDocument)document.Current).RuleCompileStatus == RuleCompileStatus.Completed || RerunAwait(document, documentType))
            {
                jvListCreate = new List<JournalEntry>();
                jvListUpdate = new List<JournalEntry>();
                return;
            }

            //Default book
            _bookService.BookOfAccount = new List<BookOfAccount>();
            // The book list was just emptied, so only entries added during this run are counted
            // below.
            _bookService.IsSave = true;
            ((IGLDocument)document.Current).RuleCompileStatus = RuleCompileStatus.Start;

            jvListCreate = new List<JournalEntry>();
            jvListUpdate = new List<JournalEntry>();

            Complie(_currentProfile.Company.Id, document, mode, documentType, previousStatus);

            // Delete mode still goes through PrepareCreateUpdate even when no entries were posted.
            if (_bookService.BookOfAccount.Count > 0 || mode == CreateUpdateMode.Delete)
            {
                var _jvList = _bookService.PrepareCreateUpdate(document, mode);
                jvListCreate = _jvList.Item1;
                jvListUpdate = _jvList.Item2;
            }

            ((IGLDocument)document.Current).RuleCompileStatus = ((IGLDocument)document.Current).RuleCompileStatus == RuleCompileStatus.Start ? RuleCompileStatus.Successful : ((IGLDocument)document.Current).RuleCompileStatus;
            // The status moves to Successful only if it is still Start, so any status set during
            // compilation is kept. The document is then stored in the base field.
            this._document = document;
        }
    }
}
