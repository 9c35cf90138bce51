/*
 * Turns a fixed-asset document into general-ledger postings. It loads the company's system
 * chart-of-account mappings and expense-category account mappings, then runs the attached rule
 * objects against one shared book service. Complie fills three lookup dictionaries, keyed by
 * system code or expense-category id, and hands each rule the dictionary that matches its type.
 * The four depreciation rules each post one side of the entry: assets with ExpenseSystemCode debit
 * a mapped depreciation account and credit ExpenseDebitId, while assets without it use accounts
 * taken from their expense category. Each rule sets the book service's GL document type and date
 * before posting, so that shared instance carries state from one rule to the next.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace Dallanix.Logic.GeneralLedger
{

    public class FixedAssetRuleRulesComplierService : RulesComplierService<FixedAsset, MongoDocument>
    {
        /// <summary>
        /// Maps system code to the chart's ChartOfAccountIdCredit, holding only charts that have
        /// one; Complie passes it only to FixedAssetDepreciationRules.
        /// </summary>
        protected IDictionary<int, long> systemChartCreditDictionary;
        /// <summary>
        /// Maps expense-category id to the category's accumulated depreciation account; Complie
        /// passes it only to the custom-category debit rule.
        /// </summary>
        protected IDictionary<int, long> depreciationChartOfAccount;
        /// <summary>
        /// Maps expense-category id to the category's own ChartOfAccountId; Complie passes it only
        /// to the custom-category credit rule.
        /// </summary>
        protected IDictionary<int, long> depreciationCreditChartOfAccount;

        private IDataHandler<ExpenseCategory> _dataHandlerExpenseCategory;


        /// <summary>
        /// The same bookService instance goes to the base class and to every rule, so properties
        /// one rule sets on it are still set for the next; rules not named in Complie's type checks
        /// receive systemChartDictionary.
        /// </summary>
        public FixedAssetRuleRulesComplierService(ICurrentProfile currentProfile, IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler, IBookOfAccountService<FixedAsset, MongoDocument> bookService, IDataHandler<BankAccount> bankAccountHandler, IDocumentReferenceService documentReferenceService, IDocumentDataHandler<FixedAsset> documentDataHandler, IDataHandler<ExpenseCategory> dataHandlerExpenseCategory)
            : base(currentProfile, systemChartOfAccountHandler, documentReferenceService, documentDataHandler, bookService)
        {
            _dataHandlerExpenseCategory = dataHandlerExpenseCategory;
            Attach(new FixedAssetDeleteRules(bookService));
            Attach(new FixedAssetResetPaymentRules(bookService));

            Attach(new FixedAssetDepreciationRules(bookService));
            Attach(new FixedAssetDepreciationCustomCategoryRules(bookService));
            Attach(new FixedAssetDeprecateRules(bookService));

            Attach(new FixedAssetDepreciationCreditRules(bookService));
            Attach(new FixedAssetDepreciationCustomCategoryCreditRules(bookService));
            Attach(new FixedAssetCreditDeprecateRules(bookService));
        }
        public override void Complie(long companyId, IDocumentModel<FixedAsset, MongoDocument> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus)
        {
            var tempDocument = new DocumentModel<IDocument, MongoDocument>();
            tempDocument.Current = document.Current;
            tempDocument.CurrentJson = document.CurrentJson;


            // A new summary is created on each call and shared by every rule in the run; the four
            // depreciation rules below do not read it.
            DocumentSummary documentSummary = new DocumentSummary();
            _bookService.BusinessDocumentType = documentType;
            // The lookups are loaded only for assets that are neither deleted nor in status
            // จำหน่าย; for those two cases the dictionaries are not reloaded in this call.
            if (!document.Current.IsDelete && document.Current.StatusInt != (int)FixedAssetStatus.จำหน่าย)
            {
                // The query keeps charts whose SystemCode is below sysCode plus the six codes in
                // the list, so a depreciation code at or above sysCode is found only if it is
                // listed here.
                var sysCode = 2001;
                var depreciationSystemCharts = new List<int>
                {
                    4012,
                    4045,
                    4043,
                    4013,
                    4046,
                    4044
                };
                var systemCharts = _systemChartOfAccountHandler.FindList(c => c.CompanyId == companyId && 
                (c.SystemCode < sysCode || depreciationSystemCharts.Contains(c.SystemCode))
                );
                // ToDictionary throws on a duplicate key, so the company must have at most one
                // chart per SystemCode among those loaded.
                systemChartDictionary = systemCharts.ToDictionary(x => x.SystemCode, x => x.ChartOfAccountId);
                // The indexer throws KeyNotFoundException if the company has no chart for this
                // system code, which stops the whole compile before any rule runs.
                _bookService.AdjustRoundingChartId = systemChartDictionary[(int)ChartOfAccountId.ขาดกำไรจากการปรับเศษสตางคคั้น];
                systemChartCreditDictionary = systemCharts.Where(x => x.ChartOfAccountIdCredit.HasValue).ToDictionary(x => x.SystemCode, x => x.ChartOfAccountIdCredit.Value);
                // Keeps only non-deleted, non-shared GL-system categories that have no system
                // code, have an account set and are linked to this company.
                var expenseCategories = _dataHandlerExpenseCategory.FindList(c => !c.IsDelete && !c.IsShare && c.IsGLSystem && !c.SystemCode.HasValue && c.ChartOfAccountId.HasValue && c.CompanyExpenseCategory.Select(s => s.CompanyId).Contains(companyId),
                 c => c.CompanyExpenseCategory).ToList();

                depreciationChartOfAccount = expenseCategories.Where(c => c.AccumulatedDepreciationChartOfAccountId.HasValue)
                .ToDictionary(x => (int)x.Id, x => x.AccumulatedDepreciationChartOfAccountId.Value); // Dev_21 1.10 in case custom  get depreciation in expense category

                // This Where repeats the query's ChartOfAccountId filter, so every loaded category
                // gets an entry here, while the dictionary above holds only those with an
                // accumulated depreciation account.
                depreciationCreditChartOfAccount = expenseCategories.Where(c => c.ChartOfAccountId.HasValue)
              .ToDictionary(x => (int)x.Id, x => x.ChartOfAccountId.Value);
            }
            foreach (var rule in _rules)
            {
                // Example: an approved asset with ExpenseSystemCode set is debited by
                // FixedAssetDepreciationRules and credited by FixedAssetDepreciationCreditRules,
                // while both custom-category rules skip it because they need ExpenseSystemCode
                // empty.
                if (rule is FixedAssetDepreciationRules)
                {
                    rule.Compile(document, systemChartCreditDictionary, mode, documentSummary, previousStatus);
                }
                else if (rule is FixedAssetDepreciationCustomCategoryRules)
                {
                    rule.Compile(document, depreciationChartOfAccount, mode, documentSummary, previousStatus);
                }
                else if (rule is FixedAssetDepreciationCustomCategoryCreditRules)
                {
                    rule.Compile(document, depreciationCreditChartOfAccount, mode, documentSummary, previousStatus);
                }
                else
                {
                    rule.Compile(document, systemChartDictionary, mode, documentSummary, previousStatus);
                }
            }
        }
    }

    public class FixedAssetDepreciationRules : IRuleEngine<FixedAsset, MongoDocument>
    {
        private IBookOfAccountService<FixedAsset, MongoDocument> _bookService;
        private List<Rule> rules;
        public FixedAssetDepreciationRules(IBookOfAccountService<FixedAsset, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
            {
                    new Rule("Current.IsDelete", ExpressionType.Equal, "false"),

            };
        }
        /// <summary>
        /// The rule list is compiled again on each call; the mode, summary and previous-status
        /// arguments are not used here.
        /// </summary>
        public void Compile(IDocumentModel<FixedAsset, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<FixedAsset, MongoDocument>>(rules);
            // Status is compared by its integer value, so any status at or above อนุมัติแล้ว in
            // the enum qualifies.
            if (compiledRules.All((rule) => rule(document)) && (int)document.Current.Status >= (int)FixedAssetStatus.อนุมัติแล้ว)
            {
                _bookService.GLdocumentType = DocumentTypes.FixedAsset;
                // SellDate must have a value, since .Value throws InvalidOperationException when
                // it is null.
                _bookService.DocumentDate = document.Current.SellDate.Value;
                if (document.Current.ExpenseSystemCode.HasValue)
                {
                    // ExpenseSystemCode is mapped to a depreciation system code, and that code is
                    // looked up in the credit-side dictionary; a code missing from it throws
                    // KeyNotFoundException.
                    var _ChartOfAccountId = document.Current.ExpenseSystemCode.Value.GetDepreciationSystemCode();
                    _bookService.AddDebit(document, _systemChartOfAccounts[_ChartOfAccountId.ToInt()], document.Current.TotalDepreciationAmount);
                }
            }
        }
    }

    public class FixedAssetDepreciationCustomCategoryRules : IRuleEngine<FixedAsset, MongoDocument>
    {
        private IBookOfAccountService<FixedAsset, MongoDocument> _bookService;
        private List<Rule> rules;
        public FixedAssetDepreciationCustomCategoryRules(IBookOfAccountService<FixedAsset, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
                {
                        new Rule("Current.IsDelete", ExpressionType.Equal, "false"),

                };
        }
        public void Compile(IDocumentModel<FixedAsset, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<FixedAsset, MongoDocument>>(rules);
            // The same gate as the system-code debit rule applies: the asset is not deleted and
            // its status is at least อนุมัติแล้ว.
            if (compiledRules.All((rule) => rule(document)) && (int)document.Current.Status >= (int)FixedAssetStatus.อนุมัติแล้ว)
            {
                _bookService.GLdocumentType = DocumentTypes.FixedAsset;
                _bookService.DocumentDate = document.Current.SellDate.Value;
                if (!document.Current.ExpenseSystemCode.HasValue)
                {
                    // The ContainsKey guard makes the rule post nothing, rather than throw, when
                    // the category has no accumulated depreciation account.
                    if (document.Current.ExpenseCategoryId.HasValue && _systemChartOfAccounts.ContainsKey((int)document.Current.ExpenseCategoryId.Value))
                        _bookService.AddDebit(document, _systemChartOfAccounts[(int)document.Current.ExpenseCategoryId.Value], document.Current.TotalDepreciationAmount);
                }
            }
        }
    }

    public class FixedAssetDepreciationCreditRules : IRuleEngine<FixedAsset, MongoDocument>
    {
        private IBookOfAccountService<FixedAsset, MongoDocument> _bookService;
        private List<Rule> rules;
        public FixedAssetDepreciationCreditRules(IBookOfAccountService<FixedAsset, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
            {
                    new Rule("Current.IsDelete", ExpressionType.Equal, "false"),

            };
        }
        public void Compile(IDocumentModel<FixedAsset, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<FixedAsset, MongoDocument>>(rules);
            // The dictionary argument is ignored; the credit account comes straight from the
            // asset's ExpenseDebitId.
            if (compiledRules.All((rule) => rule(document)) && (int)document.Current.Status >= (int)FixedAssetStatus.อนุมัติแล้ว)
            {
                _bookService.GLdocumentType = DocumentTypes.FixedAsset;
                _bookService.DocumentDate = document.Current.SellDate.Value;
                if (document.Current.ExpenseDebitId.HasValue)
                {
                    // This rule only posts for assets with ExpenseSystemCode, the counterpart of
                    // FixedAssetDepreciationRules; the amount is AssetPurchasePrice, not
                    // TotalDepreciationAmount.
                    if (document.Current.ExpenseSystemCode.HasValue)
                        _bookService.AddCredit(document, document.Current.ExpenseDebitId.Value, document.Current.AssetPurchasePrice);
                }
            }
        }
    }

    public class FixedAssetDepreciationCustomCategoryCreditRules : IRuleEngine<FixedAsset, MongoDocument>
    {
        private IBookOfAccountService<FixedAsset, MongoDocument> _bookService;
        private List<Rule> rules;
        public FixedAssetDepreciationCustomCategoryCreditRules(IBookOfAccountService<FixedAsset, MongoDocument> bookService)
        {
            _bookService = bookService;
            rules = new List<Rule>
                {
                        new Rule("Current.IsDelete", ExpressionType.Equal, "false"),

                };
        }
        public void Compile(IDocumentModel<FixedAsset, MongoDocument> document, IDictionary<int, long> _systemChartOfAccounts, CreateUpdateMode mode, DocumentSummary documentSummary, int previouseStatus)
        {
            var compiledRules = RuleEngine.CompileRule<IDocumentModel<FixedAsset, MongoDocument>>(rules);
            if (compiledRules.All((rule) => rule(document)) && (int)document.Current.Status >= (int)FixedAssetStatus.อนุมัติแล้ว)
            {
                _bookService.GLdocumentType = DocumentTypes.FixedAsset;
                _bookService.DocumentDate = document.Current.SellDate.Value;
                // ExpenseDebitId is required here even though the credited account comes from the
                // category dictionary.
                if (document.Current.ExpenseDebitId.HasValue)
                {
                    if (!document.Current.ExpenseSystemCode.HasValue)
                    {
                        // This posts to the category's ChartOfAccountId; a category id with no
                        // entry produces no posting.
                        if (document.Current.ExpenseCategoryId.HasValue && _systemChartOfAccounts.ContainsKey((int)document.Current.ExpenseCategoryId.Value))
                            _bookService.AddCredit(document, _systemChartOfAccounts[(int)document.Current.ExpenseCategoryId.Value], document.Current.AssetPurchasePrice);
                    }
                }
            }
        }
    }
}
