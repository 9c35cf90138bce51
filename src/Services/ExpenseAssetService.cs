/*
 * Keeps fixed-asset records in step with the product items of an expense document whose debit code
 * is a fixed-asset account code. The before-create and before-update hooks give such items an
 * ExpenseItemUUID, and the after hooks use that UUID to pair each item with its asset record.
 * After the document is saved, line totals come from GeneralLedgerExtensions.Calculate, and new or
 * changed assets take the line's amount without VAT as their purchase price. Depreciation fields
 * are then filled in by _calculate. Removing an expense soft-deletes every asset that
 * FindAssetsFromExpense returns for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dallanix.CurrentProfile;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using IDocument = Dallanix.Data.IDocument;
using FixedAsset = Dallanix.Data.Models.FixedAsset;
using ExpenseList = Dallanix.Data.ExpenseList;

namespace Dallanix.Logic.Services
{
    /// <summary>
    /// Each Before hook is meant to run before the expense is saved, and its After counterpart
    /// after, because the After hooks match assets to items by the UUIDs the Before hooks assign.
    /// </summary>
    public class ExpenseAssetService
    {
        private IFixedAssetLogic _fixedAssetLogic;
        private ICurrentProfile _currentProfile;
        private FixedAssetCalculatorService _assetCalculatorService;
        public ExpenseAssetService(IFixedAssetLogic fixedAssetLogic,ICurrentProfile currentProfile,FixedAssetCalculatorService assetCalculatorService)
        {
            _fixedAssetLogic = fixedAssetLogic;
            _currentProfile = currentProfile;
            _assetCalculatorService = assetCalculatorService;
        }
        /// <summary>
        /// Gives each fixed-asset item a fresh GUID on every call, so an item copied from elsewhere
        /// with an old UUID is not linked to an existing asset.
        /// </summary>
        public IDocumentModel<ExpenseList, MongoDocument> HandleAssetItemBeforeCreateExpense(IDocumentModel<ExpenseList, MongoDocument> _document)
        {

            foreach (var productItem in _document.CurrentJson.ProductItems)
            {
                if(productItem.ExpenseDebitCode.IsFixedAssetCOACode())
                {
                    productItem.ExpenseItemUUID = System.Guid.NewGuid().ToString();
                }
            }
            return _document;
        }
        
        /// <summary>
        /// The expense is wrapped in a generic DocumentModel so that
        /// GeneralLedgerExtensions.Calculate can produce per-item totals, using the company's VAT
        /// setting. Items without a fixed-asset code are skipped. If no item qualifies,
        /// CreateAssets is not called.
        /// </summary>
        public void HandleAssetItemAfterCreateExpense(IDocumentModel<ExpenseList, MongoDocument> _document)
        {
            List<Data.Models.FixedAsset> models_create = new List<Data.Models.FixedAsset>();
            DocumentModel<IDocument,MongoDocument> document = new DocumentModel<IDocument, MongoDocument>();
            document.Current = _document.Current;
            document.CurrentJson = _document.CurrentJson;
            DocumentSummary summary =  GeneralLedgerExtensions.Calculate(document , _currentProfile.Company.IsVat, false);
            foreach (var item in summary.DocumentProducItemSummary)
            {
                if(item.ProductItem.ExpenseDebitCode.IsFixedAssetCOACode())
                {
                    
                    FixedAsset model = item.ProductItem.ToFixedAsset(_document);
                    // The price is set before _calculate runs, because the depreciation values are
                    // derived from the model as it stands at that point.
                    model.AssetPurchasePrice = item.TotalWithOutVat;
                    _calculate(model, CreateUpdateMode.create);
                    models_create.Add(model);
                }
            }
            if(models_create.Any())
            {
                _fixedAssetLogic.CreateAssets(models_create);
            }
        }
        
        /// <summary>
        /// An item that already has a UUID keeps it, so it still matches its existing asset in the
        /// after-update step. An item whose code is no longer a fixed-asset code has its UUID set
        /// to null, which unlinks it so its asset gets soft-deleted afterwards.
        /// </summary>
        public IDocumentModel<ExpenseList, MongoDocument> HandleAssetItemBeforeUpdateExpense(IDocumentModel<ExpenseList, MongoDocument> _document)
        {
            foreach (var productItem in _document.CurrentJson.ProductItems)
            {
                if( string.IsNullOrEmpty(productItem.ExpenseDebitCode) == false && productItem.ExpenseDebitCode.IsFixedAssetCOACode() && string.IsNullOrEmpty(productItem.ExpenseItemUUID))
                {
                    productItem.ExpenseItemUUID = System.Guid.NewGuid().ToString();
                }
                else if (!productItem.ExpenseDebitCode.IsFixedAssetCOACode())
                {
                    productItem.ExpenseItemUUID = null;
                }
            }
            return _document;
        }
        
        public void HandleAssetItemAfterUpdateExpense(IDocumentModel<ExpenseList, MongoDocument> _document)
        {
            // These are loaded before any assets are created below, so the list holds only the
            // assets that existed before this update.
            List<Data.Models.FixedAsset> model_before = _fixedAssetLogic.FindAssetsFromExpense(_document.Current.Id);
            DocumentSummary summary =  GeneralLedgerExtensions.Calculate(new DocumentModel<IDocument,MongoDocument>{ Current = _document.Current , CurrentJson = _document.CurrentJson }, _currentProfile.Company.IsVat, false);
            
            //create 
            List<Data.Models.FixedAsset> models_create = new List<Data.Models.FixedAsset>();
            foreach (var item in summary.DocumentProducItemSummary)
            {            
                // An item becomes a new asset only if no stored asset has its UUID, such as an
                // item that was just added or just switched to a fixed-asset code.
                if(item.ProductItem.ExpenseDebitCode.IsFixedAssetCOACode() && model_before.Where(c => c.ExpenseItemUUID == item.ProductItem.ExpenseItemUUID).Any() == false )
                {
                    Data.Models.FixedAsset model = item.ProductItem.ToFixedAsset(_document);
                    model.AssetPurchasePrice = item.TotalWithOutVat;
                    _calculate(model, CreateUpdateMode.create);
                    models_create.Add(model);
                }
            }
            if(models_create.Any())
            {
                _fixedAssetLogic.CreateAssets(models_create);
            }
            
            //update
            List<Data.Models.FixedAsset> models_update = new List<Data.Models.FixedAsset>();
            foreach (var item in summary.DocumentProducItemSummary)
            {
                if(item.ProductItem.ExpenseDebitCode.IsFixedAssetCOACode())
                {
                    // The asset object taken from model_before is changed in place, so the delete
                    // pass below sees its new values.
                    Data.Models.FixedAsset asset = model_before.Where(c => c.ExpenseItemUUID == item.ProductItem.ExpenseItemUUID).FirstOrDefault();
                    if(asset != null)
                    {
                        //update asset = product items
                        ProductItem item_select = item.ProductItem;
                        asset.ExpenseId = _document.Current.Id;
                        asset.ExpenseItemUUID = item_select.ExpenseItemUUID;
                        asset.ExpenseDocumentId = _document.Current.DocumentId;
                        asset.Name = item_select.ExpenseDescription;
                        asset.ExpenseCategoryId = item_select.ExpenseCategoryId;
                        asset.ExpenseCategoryNameLocal = item_select.ExpenseCategoryNameLocal;
                        asset.ExpenseCategoryNameForeign = item_select.ExpenseCategoryNameForeign;
                        asset.ExpenseSystemCode = item_select.ExpenseSystemCode;
                        asset.ExpenseDebitId = item_select.ExpenseDebitId;
                        asset.ExpenseDebitCode = item_select.ExpenseDebitCode;
                        asset.ExpenseDebitNameLocal = item_select.ExpenseDebitNameLocal;
                        asset.ExpenseDebitNameForeign = item_select.ExpenseDebitNameForeign;
                        asset.Quantity = item_select.Quantity;
                        // Purchase and start dates both follow the document's publish date, so
                        // changing the publish date moves them.
                        asset.PurchaseDate = _document.Current.PublishedOn;
                        asset.StartDate = _document.Current.PublishedOn;
                        asset.ContactName = _document.CurrentJson.ContactName;
                        asset.DocumentReference = _document.Current.DocumentSerial;
                        asset.ModifiedBy = _currentProfile.User.Id;
                        asset.ModifiedOn = DateTime.Now;
                        asset.AssetPurchasePrice = item.TotalWithOutVat;
                        // The update mode is passed so the calculator can treat an existing asset
                        // differently from a new one when working out residual value.
                        _calculate(asset, CreateUpdateMode.update);
                        models_update.Add(asset);
                    }
                }
            }
            
            //delete
            List<Data.Models.FixedAsset> models_delete = new List<Data.Models.FixedAsset>();
            List<ProductItem> product_items = _document.CurrentJson.ProductItems;
            foreach (var item in model_before)
            {
                // An asset is dropped when no current item carries its UUID, or when its own debit
                // code is not a fixed-asset code. An asset refreshed above matched an item and
                // took that item's fixed-asset code, so it does not also land here.
                if(product_items.Where(c => c.ExpenseItemUUID == item.ExpenseItemUUID).FirstOrDefault() == null || item.ExpenseDebitCode.IsFixedAssetCOACode() == false)
                {
                    //delete
                    item.ModifiedBy = _currentProfile.User.Id;
                    item.ModifiedOn = DateTime.Now;
                    item.IsDelete = true;
                    // Clearing the UUID detaches the soft-deleted record, so a later update cannot
                    // match it to an item again.
                    item.ExpenseItemUUID = null;
                    models_delete.Add(item);
                }
            }            
            // Updated and soft-deleted assets are saved together in one UpdateAssets call.
            // Deletion works only by setting IsDelete, so the records are kept.
            models_update = models_update.Concat(models_delete).ToList();
            if(models_update.Any())
            {
                _fixedAssetLogic.UpdateAssets(models_update);
            }
            
        }
         
        /// <summary>
        /// Marks every asset linked to the removed expense as deleted and records who changed it.
        /// Unlike the update path, the UUIDs are left as they are.
        /// </summary>
        public void HandleAssetItemAfterRemoveExpense(long documentId){
            List<Data.Models.FixedAsset> model_before = _fixedAssetLogic.FindAssetsFromExpense(documentId);
            foreach (var item in model_before)
            {
                item.ModifiedBy = _currentProfile.User.Id;
                item.ModifiedOn = DateTime.Now;
                item.IsDelete = true;
            }
            if(model_before.Any())
            {
                _fixedAssetLogic.UpdateAssets(model_before);
            }
        }
        
        /// <summary>
        /// Fills the derived money fields in a fixed order. Each calculator call receives the model
        /// after the earlier assignments, so reordering them changes which values the later
        /// calculations see. For example, DepreciableAmount is computed after ResidualValue has
        /// been set on the model.
        /// </summary>
        private void _calculate(Data.Models.FixedAsset assetModel, CreateUpdateMode mode)
        {            
            assetModel.ResidualValue = _assetCalculatorService.CalculateResidualValue(assetModel, mode);
            assetModel.DepreciableAmount = _assetCalculatorService.CalculateDepreciableAmount(assetModel);
            assetModel.AnnualDepreciationPercent = _assetCalculatorService.CalculateAnnualDepreciationPercent(assetModel);
            assetModel.AnnualDepreciationAmount = _assetCalculatorService.CalculateAnnualDepreciationAmount(assetModel);           
            assetModel.AnnualDepreciationAmount = _assetCalculatorService.CalculateAnnualDepreciationAmount(assetModel);
            assetModel.TotalDepreciationAmount = _assetCalculatorService.CalculateTotalDepreciationAmount(assetModel);
            assetModel.TaxAmount = _assetCalculatorService.calculateTaxAmount(assetModel);
        }
    }
}
