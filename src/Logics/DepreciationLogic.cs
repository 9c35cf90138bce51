/*
 * Manages yearly depreciation runs for the current company. Each public method resolves a
 * fiscal-year number through GetYear and does its work on a thread-pool task. CalculateDetails
 * loads the company's undeleted assets in range of a fiscal year and recalculates each one through
 * the calculator service. CreateDepreciation and BatchUpdateAsync store the results as detail rows
 * under a run header, then hand the run to Post, which notifies the rules compiler.
 * FindResultByAsync reads a saved run, or builds an unsaved preview, and compares saved runs with
 * newer asset history rows. Every query is scoped to the current profile's company, and every
 * stamp uses its user.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;
using Dallanix.Logic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DepreciationDetail = Dallanix.Data.Models.DepreciationDetail;

namespace Dallanix.Logic.Logics
{
    /// <summary>
    /// Depreciation runs, one per fiscal year. Each run keeps a copy of every asset in range with
    /// the figures of that year and is posted to the ledger month by month by the depreciation
    /// rules compiler.
    /// </summary>
    public class DepreciationLogic : IDepreciationLogic
    {
        private ICurrentProfile _currentProfile;
        private IDataHandler<FixedAsset> _dataHandlerFixedAsset;
        private IDataHandler<Depreciation> _dataHandlerDepreciation;
        private IDataHandler<DepreciationDetail> _dataHandlerDepreciationDetail;
        private IDataHandler<DepreciationDetailHistory> _dataHandlerDepreciationDetailHistory;
        private IDepreciationCalculatorService _depreciationCalculatorService;
        private IFiscalYearLogic _fiscalYearLogic;

        /// <summary>
        /// Receives each saved run through Post, together with the save mode that produced it.
        /// </summary>
        private readonly IRulesComplierService<Depreciation, MongoDocument> _rulesComplierService;

        public DepreciationLogic(ICurrentProfile currentProfile, IDataHandler<FixedAsset> dataHandlerFixedAsset
        , IDataHandler<Depreciation> dataHandlerDepreciation, IDataHandler<DepreciationDetail> dataHandlerDepreciationDetail
        , IDataHandler<DepreciationDetailHistory> dataHandlerDepreciationDetailHistory
        , IDepreciationCalculatorService depreciationCalculatorService, IFiscalYearLogic fiscalYearLogic
        , IRulesComplierService<Depreciation, MongoDocument> rulesComplierService)
        {
            _currentProfile = currentProfile;
            _dataHandlerFixedAsset = dataHandlerFixedAsset;
            _dataHandlerDepreciation = dataHandlerDepreciation;
            _dataHandlerDepreciationDetail = dataHandlerDepreciationDetail;
            _dataHandlerDepreciationDetailHistory = dataHandlerDepreciationDetailHistory;
            _depreciationCalculatorService = depreciationCalculatorService;
            _fiscalYearLogic = fiscalYearLogic;
            _rulesComplierService = rulesComplierService;
        }

        /// <summary>
        /// Creates and posts the run of the fiscal year named by the query's Year (the current
        /// fiscal year when Year is 0).
        /// </summary>
        public Task<DepreciationResult> CreateAsync(SimpleQuery _searchQuery)
        {
            // The data calls are synchronous; Task.Run moves them off the caller's thread, and an
            // exception such as the duplicate-run error surfaces through the returned task.
            return Task.Run(() =>
            {
                var year = GetYear(_searchQuery);

                // A year that already has an undeleted run is refused, so this path does not add a
                // second undeleted run for that fiscal year.
                if (FindDepreciation(year) != null)
                {
                    throw new FlowAdvanceException(ExceptionCode.DocumentCannotBeSaved, Data.Exceptions.MessageTypes.Error, ExceptionCode.DocumentCannotBeSaved.ToString());
                }

                // The result is null when the header's save reports no rows written.
                return CreateDepreciation(year);
            });
        }

        /// <summary>
        /// Creates and posts every missing run from the first fiscal year with assets up to the
        /// query's Year, oldest first.
        /// </summary>
        public Task<List<DepreciationResult>> BatchCreateAsync(SimpleQuery searchQuery)
        {
            return Task.Run(() =>
            {
                var year = GetYear(searchQuery);
                var results = new List<DepreciationResult>();

                // Years that already have an undeleted run are read once, before the loop, and
                // skipped. Runs created in the loop are not added to this list, and the loop does
                // not need them because it visits each year once.
                var existingYears = _dataHandlerDepreciation.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false)
                    .Select(s => s.FiscalYear)
                    .ToList();

                // If the earliest asset's fiscal year comes after the requested year, the loop
                // does not run and the list is empty. With three years where only the middle one
                // has a run, the first and third are created, oldest first.
                for (var fiscalYear = GetStartFiscalYear(year); fiscalYear <= year; fiscalYear++)
                {
                    if (!existingYears.Contains(fiscalYear))
                    {
                        // A null from a failed save is added as it is.
                        results.Add(CreateDepreciation(fiscalYear));
                    }
                }

                return results;
            });
        }

        /// <summary>
        /// Recalculates every saved run from the query's Year onwards from the assets as they are
        /// now, replaces their detail rows and posts them again.
        /// </summary>
        public Task<List<DepreciationResult>> BatchUpdateAsync(SimpleQuery searchQuery)
        {
            return Task.Run(() =>
            {
                var year = GetYear(searchQuery);
                var results = new List<DepreciationResult>();

                // Every undeleted run at or after the year is redone, oldest first.
                var depreciations = _dataHandlerDepreciation.FindList(c => c.CompanyId == _currentProfile.Company.Id
                    && c.IsDelete == false
                    && c.FiscalYear >= year)
                    .OrderBy(o => o.FiscalYear)
                    .ToList();

                foreach (var depreciation in depreciations)
                {
                    var fiscalYear = _fiscalYearLogic.GetFiscalYear(depreciation.FiscalYear);
                    // Figures come from the assets as they are now, not from the run's saved
                    // details.
                    var details = CalculateDetails(fiscalYear);

                    // Old rows are matched by run id alone, whether deleted or not, and removed
                    // before the new rows are added, so the run does not end up holding both sets.
                    var oldDetails = _dataHandlerDepreciationDetail.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.DepreciationId == depreciation.Id).ToList();
                    if (oldDetails.Count > 0)
                    {
                        _dataHandlerDepreciationDetail.Delete(oldDetails);
                    }

                    // New rows take the run's existing id directly, unlike creation, where the id
                    // is not yet known.
                    var newDetails = ToDetailModels(details, depreciation.Id);
                    if (newDetails.Count > 0)
                    {
                        _dataHandlerDepreciationDetail.Save(CreateUpdateMode.Add, newDetails);
                    }

                    // Dates and totals are taken again from the fiscal year and the new rows, so
                    // the header and its details agree.
                    depreciation.BeginDate = fiscalYear.BeginPeriod;
                    depreciation.EndDate = fiscalYear.EndPeriod;
                    depreciation.AnnualDepreciationAmount = details.Sum(s => s.AnnualDepreciationAmount);
                    depreciation.TotalTaxAmount = details.Sum(s => s.TaxAmount);
                    depreciation.ModifiedBy = _currentProfile.User.Id;
                    depreciation.ModifiedOn = DateTime.Now;

                    // Only a run whose save reports a written row gets its new details attached,
                    // is posted again with Update and appears in the results. The detail rows have
                    // already been replaced either way.
                    if (_dataHandlerDepreciation.Save(CreateUpdateMode.Edit, depreciation) > 0)
                    {
                        depreciation.DepreciationDetails = newDetails;
                        Post(depreciation, CreateUpdateMode.Update);

                        results.Add(ToResult(depreciation, details));
                    }
                }

                return results;
            });
        }

        /// <summary>
        /// Returns the saved run of the query's fiscal year, or a preview calculated from the
        /// assets when that year has no run yet. For a saved run, assets changed since it was
        /// saved are listed as the update items.
        /// </summary>
        public Task<DepreciationResult> FindResultByAsync(SimpleQuery _searchQuery)
        {
            return Task.Run(() =>
            {
                var year = GetYear(_searchQuery);
                var depreciation = FindDepreciation(year);

                DepreciationResult result;
                if (depreciation != null)
                {
                    // Saved rows marked deleted are left out before grouping.
                    var details = depreciation.DepreciationDetails
                        .Where(c => c.IsDelete == false)
                        .ToGridRecord();
                    result = ToResult(depreciation, details);
                    SetUpdateItems(result, depreciation);
                }
                else
                {
                    // With no run saved, the figures are worked out now and returned in an unsaved
                    // header, with empty update lists because there is nothing older to compare
                    // against.
                    var fiscalYear = _fiscalYearLogic.GetFiscalYear(year);
                    var details = CalculateDetails(fiscalYear);
                    var preview = new Depreciation
                    {
                        CompanyId = _currentProfile.Company.Id,
                        FiscalYear = year,
                        BeginDate = fiscalYear.BeginPeriod,
                        EndDate = fiscalYear.EndPeriod,
                        AnnualDepreciationAmount = details.Sum(s => s.AnnualDepreciationAmount),
                        TotalTaxAmount = details.Sum(s => s.TaxAmount)
                    };
                    result = ToResult(preview, details);
                    result.DepreciationUpdateItem = new List<DepreciationDetailResult>();
                    result.ListUpdateOnly = new List<DepreciationCategory>();
                }

                // These are navigation flags. With the start year two before the current fiscal
                // year, asking for the current year gives HasPrev true and HasNext false, and
                // asking for the start year gives the reverse.
                result.StartFiscalYear = GetStartFiscalYear(year);
                result.CurrentFiscalYear = _fiscalYearLogic.GetCurrentFiscalYear().EndPeriod.Year;
                result.HasPrev = year > result.StartFiscalYear;
                result.HasNext = year < result.CurrentFiscalYear;

                return result;
            });
        }

        private DepreciationResult CreateDepreciation(int year)
        {
            var fiscalYear = _fiscalYearLogic.GetFiscalYear(year);
            var details = CalculateDetails(fiscalYear);

            var depreciation = new Depreciation
            {
                CompanyId = _currentProfile.Company.Id,
                FiscalYear = year,
                BeginDate = fiscalYear.BeginPeriod,
                EndDate = fiscalYear.EndPeriod,
                AnnualDepreciationAmount = details.Sum(s => s.AnnualDepreciationAmount),
                TotalTaxAmount = details.Sum(s => s.TaxAmount),
                CreatedBy = _currentProfile.User.Id,
                ModifiedBy = _currentProfile.User.Id,
                CreatedOn = DateTime.Now,
                ModifiedOn = DateTime.Now,
                IsDelete = false
            };
            // Rows are built with run id 0 because the header has no id until it is saved.
            depreciation.DepreciationDetails = ToDetailModels(details, 0);

            // Posting happens only after the save reports written rows, so the rules compiler is
            // not notified of a run that failed to save.
            if (_dataHandlerDepreciation.Save(CreateUpdateMode.Add, depreciation) > 0)
            {
                Post(depreciation, CreateUpdateMode.Add);
                return ToResult(depreciation, details);
            }

            return null;
        }

        /// <summary>
        /// Every asset of the company that is not deleted and is in range of the fiscal year,
        /// recalculated from its opening figures through each fiscal year up to this one, so the
        /// brought-forward values are those of the year before.
        /// </summary>
        private List<DepreciationDetailResult> CalculateDetails(FiscalYear fiscalYear)
        {
            var assets = _dataHandlerFixedAsset.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false)
                .ToList()
                .ToDepreciationDetailResult()
                .Where(c => c.IsInRange(fiscalYear.BeginPeriod, fiscalYear.EndPeriod))
                .ToList();

            // Returning early also avoids Min below, which throws on an empty sequence.
            if (assets.Count == 0)
            {
                return assets;
            }

            // Every asset's recalculation shares one list of fiscal years, running from the
            // calendar year of the earliest asset start to this fiscal year's end year.
            var fiscalYears = _fiscalYearLogic.GetFiscalYears(assets.Min(m => m.GetStartDate()).Year, fiscalYear.EndPeriod.Year);

            return assets.Select(asset => _depreciationCalculatorService.ReCalculate(asset, fiscalYears)).ToList();
        }

        private List<DepreciationDetail> ToDetailModels(List<DepreciationDetailResult> details, long depreciationId)
        {
            // ToModel gives the rows the run id; the company, user stamps and timestamps are set
            // here, with DateTime.Now read separately for each row.
            return details.ToModel(depreciationId).Select(detail =>
            {
                detail.CompanyId = _currentProfile.Company.Id;
                detail.CreatedBy = _currentProfile.User.Id;
                detail.ModifiedBy = _currentProfile.User.Id;
                detail.CreatedOn = DateTime.Now;
                detail.ModifiedOn = DateTime.Now;
                detail.IsDelete = false;
                return detail;
            }).ToList();
        }

        private void Post(Depreciation depreciation, CreateUpdateMode mode)
        {
            // The rules compiler receives the run as Current, with a new empty MongoDocument as
            // CurrentJson.
            var documentModel = new DocumentModel<Depreciation, MongoDocument>
            {
                Current = depreciation,
                CurrentJson = new MongoDocument()
            };

            _rulesComplierService.Notify(documentModel, mode, DocumentTypes.Depreciation);
        }

        /// <summary>
        /// Assets changed after the run was last saved, each by its latest history row, worked
        /// out again for the run's fiscal year.
        /// </summary>
        private void SetUpdateItems(DepreciationResult result, Depreciation depreciation)
        {
            // A run that was never modified falls back to its creation time; only history rows
            // created strictly after that time count as changes.
            var savedOn = depreciation.ModifiedOn ?? depreciation.CreatedOn;
            var fiscalYear = _fiscalYearLogic.GetFiscalYear(depreciation.FiscalYear);

            // History rows are grouped per asset and the newest is kept, with the higher Id
            // breaking a tie on CreatedOn; only assets in range of the run's fiscal year remain.
            var histories = _dataHandlerDepreciationDetailHistory.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.CreatedOn > savedOn)
                .GroupBy(g => g.FixedAssetId)
                .Select(s => s.OrderByDescending(o => o.CreatedOn).ThenByDescending(o => o.Id).First())
                .ToDepreciationDetailResult()
                .Where(c => c.IsInRange(fiscalYear.BeginPeriod, fiscalYear.EndPeriod))
                .ToList();

            var updateItems = new List<DepreciationDetailResult>();
            // Skipping the empty case avoids calling Min on no items, and leaves the update list
            // empty with zero totals.
            if (histories.Count > 0)
            {
                // This walk ends at the run's FiscalYear number, whereas CalculateDetails ends at
                // the fiscal year's end year.
                var fiscalYears = _fiscalYearLogic.GetFiscalYears(histories.Min(m => m.GetStartDate()).Year, depreciation.FiscalYear);
                updateItems = histories.Select(item => _depreciationCalculatorService.ReCalculate(item, fiscalYears)).ToList();
            }

            result.DepreciationUpdateItem = updateItems;
            result.ListUpdateOnly = ToCategories(updateItems);
            result.TotalUpdate = updateItems.Count;
            result.TotalUpdateDepreciationAmount = updateItems.Sum(s => s.AnnualDepreciationAmount);
            result.TotalUpdateTaxAmount = updateItems.Sum(s => s.TaxAmount);
            result.BeginDateUpdate = depreciation.BeginDate;
            result.EndDateUpdate = depreciation.EndDate;
        }

        private DepreciationResult ToResult(Depreciation depreciation, List<DepreciationDetailResult> details)
        {
            var result = depreciation.ToGridRecord();
            result.List = ToCategories(details);
            // Total counts assets, not category groups.
            result.Total = details.Count;
            // Depreciable assets without an expense category get no charge, so the user is asked
            // to set one.
            result.ShowPopupCategoryInvalid = details.Any(c => c.DepreciableAsset && !(c.ExpenseCategoryId > 0));
            return result;
        }

        private static List<DepreciationCategory> ToCategories(List<DepreciationDetailResult> details)
        {
            // Assets are grouped by expense category and debit account together. Names and codes
            // come from the group's first asset, amounts are summed, and groups are ordered by
            // debit code, with assets ordered by code inside each group. For example, three assets
            // where two share a category and debit account give two groups.
            return details
                .GroupBy(g => new { g.ExpenseCategoryId, g.ExpenseDebitId })
                .Select(group =>
                {
                    var first = group.First();
                    return new DepreciationCategory
                    {
                        ExpenseCategoryId = group.Key.ExpenseCategoryId,
                        ExpenseCategoryNameLocal = first.ExpenseCategoryNameLocal,
                        ExpenseCategoryNameForeign = first.ExpenseCategoryNameForeign,
                        ExpenseDebitId = group.Key.ExpenseDebitId,
                        ExpenseDebitCode = first.ExpenseDebitCode,
                        ExpenseDebitNameLocal = first.ExpenseDebitNameLocal,
                        ExpenseDebitNameForeign = first.ExpenseDebitNameForeign,
                        AssetPurchasePrice = group.Sum(s => s.AssetPurchasePrice),
                        TotalDepreciationAmountBroughtForward = group.Sum(s => s.TotalDepreciationAmountBroughtForward),
                        TaxAmountBroughtForward = group.Sum(s => s.TaxAmountBroughtForward),
                        AnnualDepreciationAmount = group.Sum(s => s.AnnualDepreciationAmount),
                        TaxAmount = group.Sum(s => s.TaxAmount),
                        List = group.OrderBy(o => o.Code).ToList()
                    };
                })
                .OrderBy(o => o.ExpenseDebitCode)
                .ToList();
        }

        private Depreciation FindDepreciation(int year)
        {
            // The second argument names DepreciationDetails, which FindResultByAsync reads from
            // the run returned here.
            return _dataHandlerDepreciation.Find(c => c.CompanyId == _currentProfile.Company.Id
                && c.IsDelete == false
                && c.FiscalYear == year,
                c => c.DepreciationDetails);
        }

        private int GetYear(SimpleQuery searchQuery)
        {
            // A missing query, or a Year of zero or below, means the current fiscal year, numbered
            // by the calendar year in which it ends.
            return searchQuery != null && searchQuery.Year > 0 ? searchQuery.Year : _fiscalYearLogic.GetCurrentFiscalYear().EndPeriod.Year;
        }

        /// <summary>
        /// The fiscal year holding the earliest start of the company's assets, or the given year
        /// when the company has none.
        /// </summary>
        private int GetStartFiscalYear(int year)
        {
            var assets = _dataHandlerFixedAsset.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false);
            // With no assets, the requested year is the start, so BatchCreateAsync visits only
            // that year.
            if (assets.Count == 0)
            {
                return year;
            }

            var startDate = assets.Min(m => m.GetStartDate());
            var startYear = startDate.Year;
            // Fiscal years are numbered by calendar year. If the fiscal year named by the start
            // date's calendar year ends before that date, the asset belongs to the next one. For a
            // fiscal year numbered Y that ends in the sixth month of Y, an asset starting in the
            // ninth month of Y gets Y + 1.
            if (startDate > _fiscalYearLogic.GetFiscalYear(startYear).EndPeriod)
            {
                startYear++;
            }

            return startYear;
        }
    }
}
