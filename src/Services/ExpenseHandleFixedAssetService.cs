/*
 * Keeps fixed-asset records in step with the lines of an expense document whose debit account is a
 * fixed-asset account. Before a create or update, the Before methods stamp those lines with a GUID
 * in ExpenseItemUUID. After saving, the After methods price each line through the document's
 * Calculate summary, fill in category data and run the depreciation calculator. They then create,
 * update or soft-delete assets, matching stored assets to lines by that UUID, so the Before call
 * gives lines the key the After call matches on. Removing an expense soft-deletes its assets and
 * logs a Delete history entry for each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Services
{
    public class ExpenseHandleFixedAssetService
    {
        /// <summary>
        /// These collaborators are assigned only in the constructor and are shared by every handler
        /// below.
        /// </summary>
        private IFixedAssetLogic _fixedAssetLogic;
        private ICurrentProfile _currentProfile;
        private IFixedAssetCalculatorService _assetCalculatorService;
        private IExpenseCategoryService _expenseCategoryService;

        public ExpenseHandleFixedAssetService(
            IFixedAssetLogic fixedAssetLogic,
            ICurrentProfile currentProfile,
            IFixedAssetCalculatorService assetCalculatorService,
            IExpenseCategoryService expenseCategoryService)
        {
            _fixedAssetLogic = fixedAssetLogic;
            _currentProfile = currentProfile;
            _assetCalculatorService = assetCalculatorService;
            _expenseCategoryService = expenseCategoryService;
        }

        public IDocumentModel<ExpenseList, MongoDocument> HandleAssetItemBeforeCreateExpense(
            IDocumentModel<ExpenseList, MongoDocument> _document)
        {
            // Every qualifying line gets a fresh GUID here, even one that already has a UUID; the
            // update path instead keeps existing UUIDs.
            foreach (ProductItem item in _document.CurrentJson.ProductItems)
            {
                if (item.ExpenseDebitCode.IsFixedAssetCOACode())
                {
                    item.ExpenseItemUUID = Guid.NewGuid().ToString();
                }
            }

            return _document;
        }

        public void HandleAssetItemAfterCreateExpense(IDocumentModel<ExpenseList, MongoDocument> _document)
        {
            //prepare categories
            List<ExpenseCatgoryChartOfAccount> categories = _expenseCategoryService.FindFixedAssetCategories();
            // Adds the first top-level category's subcategories to the same list, so
            // _setExpenseCategory can match either level with one FirstOrDefault search.
            categories.AddRange(categories.FirstOrDefault().SubCategories);

            List<FixedAsset> createAssets = new List<FixedAsset>();
            // Calculate runs on a DocumentModel<IDocument, MongoDocument> that shares this
            // document's Current and CurrentJson. Its summaries carry each line's ProductItem with
            // its totals with and without VAT.
            var tempDocument = new DocumentModel<IDocument, MongoDocument>
            {
                Current = _document.Current,
                CurrentJson = _document.CurrentJson,
            };
            var result = tempDocument.Calculate(_currentProfile.Company.IsVat);
            foreach (DocumentProducItemSummary item in result.DocumentProducItemSummary)
            {
                if (item.ProductItem.ExpenseDebitCode.IsFixedAssetCOACode())
                {
                    FixedAsset assetModel = item.ProductItem.ToFixedAsset(_document);
                    // A VAT-registered company records the asset at the net price and others at
                    // the gross price, and IsVatInclusive records which. For example, a line of
                    // 100 net and 107 gross gives a price of 100 with IsVatInclusive false when
                    // IsVat is true, and 107 with true otherwise.
                    assetModel.IsVatInclusive = !_currentProfile.Company.IsVat;
                    assetModel.AssetPurchasePrice = _currentProfile.Company.IsVat ? item.TotalWithOutVat : item.TotalWithVat;
                    assetModel.AssetPurchasePriceWithVat = item.TotalWithVat;
                    assetModel.AssetPurchasePriceWithoutVat = item.TotalWithOutVat;
                    // Category lookup runs before _calculate because it may set DepreciableAsset
                    // and TaxLife, so the calculator receives the asset with them already set.
                    assetModel = _setExpenseCategory(assetModel, categories, CreateUpdateMode.Create);
                    _calculate(assetModel, CreateUpdateMode.Create);
                    createAssets.Add(assetModel);
                }
            }


            if (createAssets.Any())
            {
                // All new assets go to CreateAssets in one call, and nothing is sent when no line
                // is a fixed-asset line.
                _fixedAssetLogic.CreateAssets(createAssets);
            }
        }

        /// <summary>
        /// Fills category data from the combined category list and returns the same asset instance.
        /// With category id 0, the first category whose DebitId equals the asset's ExpenseDebitId
        /// supplies the category, system code and credit account fields. With an id, only
        /// DepreciableAsset comes from the match. TaxLife is copied only in Create mode, so an
        /// update keeps the stored tax life. If nothing matches, the asset is returned unchanged.
        /// </summary>
        private FixedAsset _setExpenseCategory(FixedAsset assetModel, List<ExpenseCatgoryChartOfAccount> categories,
            CreateUpdateMode mode)
        {
            if (assetModel.ExpenseCategoryId == 0)
            {
                var temp = categories.FirstOrDefault(c =>
                    c.DebitId == assetModel.ExpenseDebitId && c.CategoryId != 0);
                if (temp != null)
                {
                    assetModel.DepreciableAsset = temp.DepreciableAsset;
                    assetModel.ExpenseCategoryId = temp.CategoryId;
                    assetModel.ExpenseCategoryNameLocal = temp.CategoryNameLocal;
                    assetModel.ExpenseCategoryNameForeign = temp.CategoryNameForeign;
                    // SystemCode is read through .Value and cast to ChartOfAccountId, with null
                    // kept as null.
                    assetModel.ExpenseSystemCode = temp.SystemCode == null ? null : (ChartOfAccountId?)temp.SystemCode.Value;
                    assetModel.ExpenseCreditId = temp.CreditId;
                    assetModel.ExpenseCreditCode = temp.CreditCode;
                    assetModel.ExpenseCreditCategory = temp.CreditCategory;
                    assetModel.ExpenseCreditNameLocal = temp.CreditNameLocal;
                    assetModel.ExpenseCreditNameForeign = temp.CreditNameForeign;
                    if (mode == CreateUpdateMode.Create)
                    {
                        assetModel.TaxLife = temp.TaxLife;
                    }
                }
            }
            else
            {
                var temp = categories.FirstOrDefault(c => c.CategoryId == assetModel.ExpenseCategoryId);
                if (temp != null)
                {
                    assetModel.DepreciableAsset = temp.DepreciableAsset;
                    if (mode == CreateUpdateMode.Create)
                    {
                        assetModel.TaxLife = temp.TaxLife;
                    }
                }
            }

            return assetModel;
        }

        public IDocumentModel<ExpenseList, MongoDocument> HandleAssetItemBeforeUpdateExpense(
            IDocumentModel<ExpenseList, MongoDocument> _document)
        {
            foreach (ProductItem item in _document.CurrentJson.ProductItems)
            {
                // Only lines without a UUID get one, so saved lines keep the key linking them to
                // their existing asset. The empty check on ExpenseDebitCode runs before
                // IsFixedAssetCOACode is called.
                if (!string.IsNullOrEmpty(item.ExpenseDebitCode) && item.ExpenseDebitCode.IsFixedAssetCOACode() && string.IsNullOrEmpty(item.ExpenseItemUUID))
                {
                    item.ExpenseItemUUID = Guid.NewGuid().ToString();
                }
            }

            return _document;
        }

        public void HandleAssetItemAfterUpdateExpense(IDocumentModel<ExpenseList, MongoDocument> _document)
        {
            //prepare categories
            List<ExpenseCatgoryChartOfAccount> categories = _expenseCategoryService.FindFixedAssetCategories();
            categories.AddRange(categories.FirstOrDefault().SubCategories);

            // Loads the expense's assets including soft-deleted ones, so a line whose asset was
            // deleted earlier is matched and revived below instead of created again.
            List<FixedAsset> assDbList = _fixedAssetLogic.FindAssetsFromExpenseWithDelete(
                _document.Current.Id);

            // Only assets not yet deleted are candidates for deletion when their line has
            // disappeared.
            List<FixedAsset> assOldDeleteList = assDbList.Where(c => c.IsDelete == false).ToList();

            //To Create
            List<FixedAsset> createAssets = new List<FixedAsset>();
            //To Edit Lump get matching between productitem and fixed assets
            List<FixedAsset> editLumpAssets = new List<FixedAsset>();
            //To Delete
            List<FixedAsset> deleteAssets = new List<FixedAsset>();

            var temp = new DocumentModel<IDocument, MongoDocument>
            {
                Current = _document.Current,
                CurrentJson = _document.CurrentJson,
            };
            var result = temp.Calculate(_currentProfile.Company.IsVat);
            var productExpenses = result.DocumentProducItemSummary.Where(c => c.ProductItem.ExpenseDebitCode.IsFixedAssetCOACode()).ToList();
            //For create expense and fixed assset from expense
            foreach (DocumentProducItemSummary item in productExpenses)
            {
                // A line counts as new when no stored asset, deleted or not, shares its UUID.
                if (!assDbList.Any(c => c.ExpenseItemUUID == item.ProductItem.ExpenseItemUUID))
                {
                    //order matter
                    FixedAsset assetModel = item.ProductItem.ToFixedAsset(_document);
                    assetModel.IsVatInclusive = !_currentProfile.Company.IsVat;
                    assetModel.AssetPurchasePrice = _currentProfile.Company.IsVat ? item.TotalWithOutVat : item.TotalWithVat;
                    assetModel.AssetPurchasePriceWithVat = item.TotalWithVat;
                    assetModel.AssetPurchasePriceWithoutVat = item.TotalWithOutVat;
                    assetModel = _setExpenseCategory(assetModel, categories, CreateUpdateMode.Create);
                    _calculate(assetModel, CreateUpdateMode.Create);
                    createAssets.Add(assetModel);
                }
            }


            //Save all create assets
            if (createAssets.Any())
            {
                _fixedAssetLogic.CreateAssets(createAssets);
                //remove assteCreate list from productExpenses items
                var createListUUID = createAssets.Select(c => c.ExpenseItemUUID);
                // Lines just created are dropped, so the edit loop only sees lines that already
                // had an asset. New assets never appear in assOldDeleteList, so the reduced list
                // still finds every kept line in the delete check below.
                productExpenses = productExpenses.Where(c => !createListUUID.Contains(c.ProductItem.ExpenseItemUUID)).ToList();
            }

            //Edit Lump assssts

            List<FixedAsset> assAllList = new List<FixedAsset>();

            foreach (DocumentProducItemSummary item in productExpenses)
            {
                ProductItem _productItem = item.ProductItem;
                FixedAsset assetModel = assDbList.Where(c => c.ExpenseItemUUID == _productItem.ExpenseItemUUID).FirstOrDefault();
                if (assetModel != null)
                {
                    // The clone keeps the pre-edit values so IsEffectToDepreciation can compare
                    // them with the edited asset.
                    FixedAsset oldModel = assetModel.Clone();
                    assetModel.Name = _productItem.ExpenseDescription;
                    assetModel.ExpenseCategoryId = _productItem.ExpenseCategoryId;
                    assetModel.ExpenseCategoryNameLocal = _productItem.ExpenseCategoryNameLocal;
                    assetModel.ExpenseCategoryNameForeign = _productItem.ExpenseCategoryNameForeign;
                    assetModel.ExpenseSystemCode = _productItem.ExpenseSystemCode;
                    assetModel.ExpenseDebitId = _productItem.ExpenseDebitId;
                    assetModel.ExpenseDebitCode = _productItem.ExpenseDebitCode;
                    // Debit names are stored without the leading "code / " prefix; with code 1501,
                    // the name "1501 / Equipment" becomes "Equipment".
                    assetModel.ExpenseDebitNameLocal = _productItem.ExpenseDebitNameLocal.Replace(_productItem.ExpenseDebitCode + " / ", "");
                    assetModel.ExpenseDebitNameForeign = _productItem.ExpenseDebitNameForeign.Replace(_productItem.ExpenseDebitCode + " / ", "");
                    assetModel.ExpenseCreditId = _productItem.ExpenseCreditId;
                    assetModel.ExpenseCreditCode = _productItem.ExpenseCreditCode;
                    assetModel.ExpenseCreditNameLocal = _productItem.ExpenseCreditNameLocal;
                    assetModel.ExpenseCreditNameForeign = _productItem.ExpenseCreditNameForeign;
                    // Update mode refreshes DepreciableAsset but leaves TaxLife as stored. If the
                    // line's category id is 0, the debit-based lookup also overwrites the credit
                    // fields just copied from the line.
                    assetModel = _setExpenseCategory(assetModel, categories, CreateUpdateMode.Update);
                    assetModel.Quantity = _productItem.Quantity;
                    assetModel.UnitName = _productItem.UnitName;
                    assetModel.PurchaseDate = _document.Current.PublishedOn;
                    assetModel.StartDate = _document.Current.PublishedOn;
                    assetModel.ContactName = _document.CurrentJson.ContactName;
                    assetModel.DocumentReference = _document.Current.DocumentSerial;
                    // Price follows the asset's own stored IsVatInclusive, not the company's
                    // current IsVat, so the price basis chosen at creation is kept.
                    assetModel.AssetPurchasePrice = assetModel.IsVatInclusive == true ? item.TotalWithVat : item.TotalWithOutVat;
                    assetModel.AssetPurchasePriceWithVat = item.TotalWithVat;
                    assetModel.AssetPurchasePriceWithoutVat = item.TotalWithOutVat;
                    assetModel.ModifiedBy = _currentProfile.User.Id;
                    assetModel.ModifiedOn = DateTime.Now;
                    // Status and sale data are reset on every edit, so a sold asset returns to
                    // Active with no sell date or price.
                    assetModel.Status = FixedAssetStatus.Active;
                    assetModel.SellDate = null;
                    assetModel.SellPrice = null;

                    // A cancelled expense soft-deletes the asset; any other status makes it
                    // active, which also revives a previously deleted one.
                    if (_document.Current.Status == ExpenseStatus.Cancel)
                    {
                        assetModel.IsDelete = true;
                    }
                    else
                    {
                        assetModel.IsDelete = false;
                    }
                    _calculate(assetModel, CreateUpdateMode.Update);
                    // A kept asset gets an Edit history entry only when IsEffectToDepreciation
                    // reports a change, while a deleted one always gets a Delete entry.
                    if (!assetModel.IsDelete && oldModel.IsEffectToDepreciation(assetModel))
                    {
                        editLumpAssets.Add(assetModel);
                    }
                    else if (assetModel.IsDelete == true)
                    {
                        deleteAssets.Add(assetModel);
                    }

                    // Every matched asset is persisted, whether or not any field changed.
                    assAllList.Add(assetModel);

                }
            }

            List<FixedAsset> delLumpOtherAssets = new List<FixedAsset>();

            foreach (FixedAsset item in assOldDeleteList)
            {
                // Active assets whose UUID appears in no remaining line belong to removed lines
                // and are soft-deleted, with the same status and sale reset as edits.
                if (productExpenses.Where(
                        c => c.ProductItem.ExpenseItemUUID == item.ExpenseItemUUID).FirstOrDefault() == null)
                {
                    item.ModifiedBy = _currentProfile.User.Id;
                    item.ModifiedOn = DateTime.Now;
                    item.IsDelete = true;
                    item.Status = FixedAssetStatus.Active;
                    item.SellDate = null;
                    item.SellPrice = null;
                    deleteAssets.Add(item);
                    delLumpOtherAssets.Add(item);
                }
            }

            assAllList = assAllList.Concat(delLumpOtherAssets).ToList();

            if (assAllList.Any())
            {
                // One UpdateAssets call persists edits and deletions together, and the history
                // entries below are written only after it.
                _fixedAssetLogic.UpdateAssets(assAllList);
            }


            editLumpAssets.ForEach(
                fixedAsset => { _fixedAssetLogic.HandleFixedAssetHistory(fixedAsset, FixedAssetUpdateType.Edit); });

            deleteAssets.ForEach(
                fixedAsset => { _fixedAssetLogic.HandleFixedAssetHistory(fixedAsset, FixedAssetUpdateType.Delete); });
        }

        /// <summary>
        /// Compares nine asset fields with the line and document values and returns false at the
        /// first difference, or true when all match.
        /// </summary>
        private bool _isEqual(IDocumentModel<ExpenseList, MongoDocument> _document, DocumentProducItemSummary item, FixedAsset assetModel,
            ProductItem _productItem)
        {
            if (assetModel.Name != _productItem.ExpenseDescription)
            {
                return false;
            }

            if (assetModel.ExpenseCategoryId != _productItem.ExpenseCategoryId)
            {
                return false;
            }

            if (assetModel.ExpenseDebitId != _productItem.ExpenseDebitId)
            {
                return false;
            }

            if (assetModel.Quantity != _productItem.Quantity)
            {
                return false;
            }

            if (assetModel.PurchaseDate != _document.Current.PublishedOn)
            {
                return false;
            }

            if (assetModel.StartDate != _document.Current.PublishedOn)
            {
                return false;
            }

            if (assetModel.ContactName != _document.CurrentJson.ContactName)
            {
                return false;
            }

            if (assetModel.DocumentReference != _document.Current.DocumentSerial)
            {
                return false;
            }

            if (assetModel.AssetPurchasePrice != item.TotalWithOutVat)
            {
                return false;
            }


            return true;

        }

        /// <summary>
        /// Soft-deletes every asset returned for the document, resetting status and sale data as
        /// the update path does. It then makes one UpdateAssets call and writes a Delete history
        /// entry per asset. When the document has no assets, nothing is sent.
        /// </summary>
        public void HandleAssetItemAfterRemoveExpense(long documentId)
        {
            List<FixedAsset> assets = _fixedAssetLogic.FindAssetsFromExpense(documentId);

            foreach (FixedAsset fixedAsset in assets)
            {
                fixedAsset.ModifiedBy = _currentProfile.User.Id;
                fixedAsset.ModifiedOn = DateTime.Now;
                fixedAsset.IsDelete = true;
                fixedAsset.Status = FixedAssetStatus.Active;
                fixedAsset.SellDate = null;
                fixedAsset.SellPrice = null;
            }

            if (assets.Any())
            {
                _fixedAssetLogic.UpdateAssets(assets);
                // The IsDelete filter passes every asset, since the loop above set it on each one.
                assets.Where(c => c.IsDelete).ToList().ForEach(
                    fixedAsset =>
                    {
                        _fixedAssetLogic.HandleFixedAssetHistory(fixedAsset, FixedAssetUpdateType.Delete);
                    });
            }
        }


        /// <summary>
        /// Fills the depreciation figures in a fixed order. Each calculator call receives the asset
        /// after the assignments above it, so later figures can build on ResidualValue and
        /// DepreciableAmount. Only the residual value receives the create or update mode.
        /// </summary>
        private void _calculate(FixedAsset assetModel, CreateUpdateMode mode)
        {
            assetModel.ResidualValue = _assetCalculatorService.CalculateResidualValue(assetModel, mode);
            assetModel.DepreciableAmount = _assetCalculatorService.CalculateDepreciableAmount(assetModel);
            assetModel.AnnualDepreciationPercent = _assetCalculatorService.CalculateAnnualDepreciationPercent(assetModel);
            assetModel.AnnualDepreciationAmount = _assetCalculatorService.CalculateAnnualDepreciationAmount(assetModel);
            assetModel.TotalDepreciationAmount = _assetCalculatorService.CalculateTotalDepreciationAmount(assetModel);
            assetModel.TaxAmount = _assetCalculatorService.calculateTaxAmount(assetModel);
        }
    }
}
