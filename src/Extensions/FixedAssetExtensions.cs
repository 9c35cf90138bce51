/*
 * Maps fixed assets and their depreciation records between the stored models (FixedAsset,
 * DepreciationDetail, DepreciationDetailHistory, Depreciation) and the result models the logic
 * layer returns, and adds small rules used in depreciation work. An asset read for display goes
 * through ToGridRecord, which also resolves media paths through GetMedia and builds an action
 * sheet. An edited result comes back through ToModel, which either creates a new asset or updates
 * one already loaded. Assets can be snapshotted as history rows or turned into detail results, and
 * detail results become DepreciationDetail rows tied to a depreciation id. Expense line items
 * become new assets through ToFixedAsset; the class holds no state, though GetMedia changes the
 * Media objects it is given.
 */
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Helpers;
using System;
using Dallanix.Data.Models;
using Dallanix.Logic.Models;
using System.Linq;
using Newtonsoft.Json;
using DepreciationDetail = Dallanix.Data.Models.DepreciationDetail;

namespace Dallanix.Logic.Extensions
{
    /// <summary>
    /// Static holder for extension methods with no fields, so calls share nothing beyond the
    /// objects passed in and can run in any order.
    /// </summary>
    public static class FixedAssetExtensions
    {
        /// <summary>
        /// Converts each asset in order with the single-asset overload, passing the same profile to
        /// every item; an empty list gives an empty list.
        /// </summary>
        public static List<FixedAssetResult> ToGridRecord(this List<FixedAsset> docModel, ICurrentProfile currentProfile)
        {
            return docModel.Select(s =>
            {
                return s.ToGridRecord(currentProfile);
            }).ToList();
        }

        /// <summary>
        /// Builds the grid row for one asset: copies the stored fields, turns both galleries into
        /// media lists with paths for the current company, then fills the status text and the
        /// action sheet.
        /// </summary>
        public static FixedAssetResult ToGridRecord(this FixedAsset docModel, ICurrentProfile currentProfile)
        {
            // AssetImageResult is the first item GetMedia returns for the image gallery after its
            // sort, or null when there is none; Attachments gets the whole sorted list of the
            // other gallery.
            var fixedAsset = new FixedAssetResult()
            {
                // Information
                StartDate = docModel.StartDate,

                // Depreciation parameter
                AssetPurchasePrice = docModel.AssetPurchasePrice,
                DepreciableAsset = docModel.DepreciableAsset,
                ResidualValue = docModel.ResidualValue,
                DepreciableAmount = docModel.DepreciableAmount,
                TaxLife = docModel.TaxLife,
                AnnualDepreciationPercent = docModel.AnnualDepreciationPercent,
                AccumulatedDepreciationBroughtForward = docModel.AccumulatedDepreciationBroughtForward,
                AnnualDepreciationAmount = docModel.AnnualDepreciationAmount, // Calculated Field
                DepreciationCalculationStartDate = docModel.DepreciationCalculationStartDate, // Calculated Field
                AccumulatedDepreciationAmount = docModel.AccumulatedDepreciationAmount, // Calculated Field
                TotalDepreciationAmount = docModel.TotalDepreciationAmount, // Calculated Field
                TaxAmount = docModel.TaxAmount, // Calculated Field

                // Asset Info
                ContactName = docModel.ContactName,
                SerialNumber = docModel.SerialNumber,
                ExpirationDate = docModel.ExpirationDate,
                LocationName = docModel.LocationName,
                UserName = docModel.UserName,
                Note = docModel.Note,
                GalleryId = docModel.GalleryId,
                SellDate = docModel.SellDate,
                AssetImageGalleryId = docModel.AssetImageGalleryId,
                PurchaseDate = docModel.PurchaseDate,
                UnitName = docModel.UnitName,

                Id = docModel.Id,
                CompanyId = docModel.CompanyId,
                CreatedOn = docModel.CreatedOn,
                ModifiedOn = docModel.ModifiedOn,
                CreatedBy = docModel.CreatedBy,
                ModifiedBy = docModel.ModifiedBy,
                IsDelete = docModel.IsDelete,
                Type = docModel.Type,
                Code = docModel.Code,
                Name = docModel.Name,
                Description = docModel.Description,
                DocumentReference = docModel.DocumentReference,

                ExpenseCategoryId = docModel.ExpenseCategoryId,
                ExpenseCategoryNameLocal = docModel.ExpenseCategoryNameLocal,
                ExpenseCategoryNameForeign = docModel.ExpenseCategoryNameForeign,
                ExpenseSystemCode = docModel.ExpenseSystemCode,

                ExpenseDebitId = docModel.ExpenseDebitId,
                ExpenseDebitCode = docModel.ExpenseDebitCode,
                ExpenseDebitNameLocal = docModel.ExpenseDebitNameLocal,
                ExpenseDebitNameForeign = docModel.ExpenseDebitNameForeign,

                ExpenseCreditId = docModel.ExpenseCreditId,
                ExpenseCreditCode = docModel.ExpenseCreditCode,
                ExpenseCreditNameLocal = docModel.ExpenseCreditNameLocal,
                ExpenseCreditNameForeign = docModel.ExpenseCreditNameForeign,

                Quantity = docModel.Quantity,

                Status = docModel.Status,
                AssetImageResult = GetMedia(docModel.AssetImageGallery, currentProfile).FirstOrDefault(),
                Attachments = GetMedia(docModel.Gallery, currentProfile),

                ExpenseId = docModel.ExpenseId,
                ExpenseItemUUID = docModel.ExpenseItemUUID,
                ExpenseDocumentId = docModel.ExpenseDocumentId,

                DepreciationBroughtForward = docModel.DepreciationBroughtForward,


                IsVatInclusive = docModel.IsVatInclusive,
                AssetPurchasePriceWithVat = docModel.AssetPurchasePriceWithVat,
                AssetPurchasePriceWithoutVat = docModel.AssetPurchasePriceWithoutVat,
            };
            // Status as its enum member name, e.g. FixedAssetStatus.Active becomes "Active"; it is
            // set after the initializer because it reads the copied Status.
            fixedAsset.StatusString = fixedAsset.Status.ToString();

            // The action sheet is built from the finished result, so this must stay after every
            // field above is set; moving it earlier would hand it a partly filled row.
            fixedAsset.actions = new FixedAssetActionSheet(fixedAsset).GetSheet();


            return fixedAsset;
        }


        /// <summary>
        /// Applies an edited result onto a stored asset. With no asset given it builds a new one
        /// (create mode); otherwise it changes the given instance in place and returns it (update
        /// mode). Id, CompanyId, CreatedOn, CreatedBy, the gallery ids, the expense links and Type
        /// come from docModel only on create, so an update never changes them.
        /// </summary>
        public static FixedAsset ToModel(this FixedAssetResult docModel, FixedAsset fixedAsset = null)
        {
            // Remembers which branch ran, since the later steps need it after fixedAsset is no
            // longer null.
            CreateUpdateMode createupdate;
            if (fixedAsset == null)
            {
                fixedAsset = new FixedAsset();

                // Identity and audit fields are taken from docModel only here.
                fixedAsset.Id = docModel.Id;
                fixedAsset.CompanyId = docModel.CompanyId;
                fixedAsset.CreatedOn = docModel.CreatedOn;
                fixedAsset.CreatedBy = docModel.CreatedBy;
                fixedAsset.GalleryId = docModel.GalleryId;
                fixedAsset.AssetImageGalleryId = docModel.AssetImageGalleryId;

                fixedAsset.Gallery = docModel.Gallery; // To later add file to document;
                fixedAsset.AssetImageGallery = docModel.AssetImageGallery;

                fixedAsset.ExpenseId = docModel.ExpenseId;
                fixedAsset.ExpenseItemUUID = docModel.ExpenseItemUUID;
                fixedAsset.ExpenseDocumentId = docModel.ExpenseDocumentId;

                fixedAsset.Status = FixedAssetStatus.Active; // Send Back Active as Default Status
                fixedAsset.SellDate = null;
                // Type is set once at creation; the update branch leaves the stored type in place,
                // and the check below reads it.
                fixedAsset.Type = docModel.Type;

                fixedAsset.DepreciationBroughtForward = false; // Default for Expense Fixed Asset
                createupdate = CreateUpdateMode.Create;
            }
            else
            {
                // In update mode, status, sell date and the VAT flag always follow docModel.
                createupdate = CreateUpdateMode.Update;
                fixedAsset.Status = docModel.Status;
                fixedAsset.SellDate = docModel.SellDate;

                fixedAsset.IsVatInclusive = docModel.IsVatInclusive;
                // Picks the price that matches the VAT flag, e.g. IsVatInclusive true with 1070
                // with VAT and 1000 without stores 1070. For assets not of type Expense this is
                // overwritten again just below by docModel.AssetPurchasePrice, so only Expense
                // assets keep it.
                fixedAsset.AssetPurchasePrice = docModel.IsVatInclusive ? docModel.AssetPurchasePriceWithVat : docModel.AssetPurchasePriceWithoutVat;

            }

            // Name, quantity, reference, price and purchase date are written on create, and on
            // update only for assets not of type Expense; an Expense asset being updated keeps
            // these as first filled, which ToFixedAsset takes from the expense line and document.
            if(createupdate == CreateUpdateMode.Create || fixedAsset.Type != FixedAssetType.Expense)
            {
                fixedAsset.Name = docModel.Name;
                fixedAsset.Quantity = docModel.Quantity;
                fixedAsset.DocumentReference = docModel.DocumentReference;

                fixedAsset.AssetPurchasePrice = docModel.AssetPurchasePrice;
                fixedAsset.PurchaseDate = docModel.PurchaseDate;
            }
            // From here on fields are copied in both modes.
            fixedAsset.StartDate = docModel.StartDate;


            // Depreciation inputs are taken exactly as sent; nothing here checks or recalculates
            // them.
            fixedAsset.DepreciableAsset = docModel.DepreciableAsset;
            fixedAsset.ResidualValue = docModel.ResidualValue;
            fixedAsset.DepreciableAmount = docModel.DepreciableAmount;
            fixedAsset.TaxLife = docModel.TaxLife;
            fixedAsset.AnnualDepreciationPercent = docModel.AnnualDepreciationPercent;
            fixedAsset.AccumulatedDepreciationBroughtForward = docModel.AccumulatedDepreciationBroughtForward;

            // Calculated amounts are stored as they arrive, so they are only as current as the
            // values in docModel.
            fixedAsset.AnnualDepreciationAmount = docModel.AnnualDepreciationAmount;
            fixedAsset.DepreciationCalculationStartDate = docModel.DepreciationCalculationStartDate;
            fixedAsset.AccumulatedDepreciationAmount = docModel.AccumulatedDepreciationAmount;
            fixedAsset.TotalDepreciationAmount = docModel.TotalDepreciationAmount;
            fixedAsset.TaxAmount = docModel.TaxAmount;

            // Descriptive asset details, copied in both modes.
            fixedAsset.ContactName = docModel.ContactName;
            fixedAsset.SerialNumber = docModel.SerialNumber;
            fixedAsset.ExpirationDate = docModel.ExpirationDate;
            fixedAsset.LocationName = docModel.LocationName;
            fixedAsset.UserName = docModel.UserName;
            fixedAsset.Note = docModel.Note;
            // Sell date is set again here on update only, so a new asset keeps no sell date and
            // an updated one stores docModel.SellDate.
            if (createupdate == CreateUpdateMode.Update)
                fixedAsset.SellDate = docModel.SellDate;

            // Only the modified stamp is taken on update; the created stamp stays as set at
            // creation.
            fixedAsset.ModifiedOn = docModel.ModifiedOn;
            fixedAsset.ModifiedBy = docModel.ModifiedBy;

            fixedAsset.IsDelete = docModel.IsDelete;

            fixedAsset.Code = docModel.Code; // Add to result model when update database
            fixedAsset.Description = docModel.Description;

            // Expense category and debit and credit account fields are copied in both modes, so an
            // update can move an Expense asset to other accounts while its name and price stay
            // fixed.
            fixedAsset.ExpenseCategoryId = docModel.ExpenseCategoryId;
            fixedAsset.ExpenseCategoryNameLocal = docModel.ExpenseCategoryNameLocal;
            fixedAsset.ExpenseCategoryNameForeign = docModel.ExpenseCategoryNameForeign;
            fixedAsset.ExpenseSystemCode = docModel.ExpenseSystemCode;

            fixedAsset.ExpenseDebitId = docModel.ExpenseDebitId;
            fixedAsset.ExpenseDebitCode = docModel.ExpenseDebitCode;
            fixedAsset.ExpenseDebitNameLocal = docModel.ExpenseDebitNameLocal;
            fixedAsset.ExpenseDebitNameForeign = docModel.ExpenseDebitNameForeign;


            fixedAsset.ExpenseCreditId = docModel.ExpenseCreditId;
            fixedAsset.ExpenseCreditCode = docModel.ExpenseCreditCode;
            fixedAsset.ExpenseCreditNameLocal = docModel.ExpenseCreditNameLocal;
            fixedAsset.ExpenseCreditNameForeign = docModel.ExpenseCreditNameForeign;

            fixedAsset.UnitName = docModel.UnitName;

            // Assigned in both modes after the branches, so the returned asset carries docModel's
            // value here.
            fixedAsset.DepreciationBroughtForward = docModel.DepreciationBroughtForward;


            // In update mode this is the same instance that was passed in.
            return fixedAsset;
        }

        /// <summary>
        /// Converts each detail row in order; empty input gives an empty list.
        /// </summary>
        public static List<DepreciationDetailResult> ToGridRecord(this IEnumerable<DepreciationDetail> docModel)
        {
            return docModel.Select(s =>
            {
                return s.ToGridRecord();
            }).ToList();
        }

        /// <summary>
        /// Copies a stored detail row to its result form field for field, including the
        /// brought-forward totals, Days and both the asset and depreciation ids; unlike the asset
        /// overload, no media or action sheet is built.
        /// </summary>
        public static DepreciationDetailResult ToGridRecord(this DepreciationDetail docModel)
        {
            return new DepreciationDetailResult()
            {
                Id = docModel.Id,

                // Information
                StartDate = docModel.StartDate,

                // Depreciation parameter
                AssetPurchasePrice = docModel.AssetPurchasePrice,
                DepreciableAsset = docModel.DepreciableAsset,
                ResidualValue = docModel.ResidualValue,
                DepreciableAmount = docModel.DepreciableAmount,
                TaxLife = docModel.TaxLife,
                AnnualDepreciationPercent = docModel.AnnualDepreciationPercent,
                AccumulatedDepreciationBroughtForward = docModel.AccumulatedDepreciationBroughtForward,
                AnnualDepreciationAmount = docModel.AnnualDepreciationAmount, // Calculated Field
                DepreciationCalculationStartDate = docModel.DepreciationCalculationStartDate, // Calculated Field
                AccumulatedDepreciationAmount = docModel.AccumulatedDepreciationAmount, // Calculated Field
                TotalDepreciationAmount = docModel.TotalDepreciationAmount, // Calculated Field
                
                TotalDepreciationAmountBroughtForward = docModel.TotalDepreciationAmountBroughtForward,
                TaxAmountBroughtForward = docModel.TaxAmountBroughtForward,
                Days = docModel.Days,
                TaxAmount = docModel.TaxAmount, // Calculated Field
                
                // Asset Info
                SellDate = docModel.SellDate,                
                PurchaseDate = docModel.PurchaseDate,
                UnitName = docModel.UnitName,

                CompanyId = docModel.CompanyId,
                CreatedOn = docModel.CreatedOn,
                ModifiedOn = docModel.ModifiedOn,
                CreatedBy = docModel.CreatedBy,
                ModifiedBy = docModel.ModifiedBy,
                IsDelete = docModel.IsDelete,
                Type = docModel.Type,
                Code = docModel.Code,
                Name = docModel.Name,
                DocumentReference = docModel.DocumentReference,


                ExpenseCategoryId = docModel.ExpenseCategoryId,
                ExpenseCategoryNameLocal = docModel.ExpenseCategoryNameLocal,
                ExpenseCategoryNameForeign = docModel.ExpenseCategoryNameForeign,
                ExpenseSystemCode = docModel.ExpenseSystemCode,

                ExpenseDebitId = docModel.ExpenseDebitId,
                ExpenseDebitCode = docModel.ExpenseDebitCode,
                ExpenseDebitNameLocal = docModel.ExpenseDebitNameLocal,
                ExpenseDebitNameForeign = docModel.ExpenseDebitNameForeign,

                ExpenseCreditId = docModel.ExpenseCreditId,
                ExpenseCreditCode = docModel.ExpenseCreditCode,
                ExpenseCreditNameLocal = docModel.ExpenseCreditNameLocal,
                ExpenseCreditNameForeign = docModel.ExpenseCreditNameForeign,

                Quantity = docModel.Quantity,
                Status = docModel.Status,

                ExpenseId = docModel.ExpenseId,
                ExpenseItemUUID = docModel.ExpenseItemUUID,
                ExpenseDocumentId = docModel.ExpenseDocumentId,

                DepreciationBroughtForward = docModel.DepreciationBroughtForward,

                FixedAssetId = docModel.FixedAssetId,
                DepreciationId = docModel.DepreciationId
                
            };            
        }


        /// <summary>
        /// Builds the stored depreciation header from its result, field for field; it writes the
        /// same fields the Depreciation overload of ToGridRecord reads, so a round trip keeps them
        /// all.
        /// </summary>
        public static Depreciation ToModel(this DepreciationResult docModel)
        {
            return new Depreciation()
            {
                Id = docModel.Id,
                CreatedOn = docModel.CreatedOn,
                ModifiedOn = docModel.ModifiedOn,
                CreatedBy = docModel.CreatedBy,
                ModifiedBy = docModel.ModifiedBy,
                IsDelete = docModel.IsDelete,
                AnnualDepreciationAmount = docModel.AnnualDepreciationAmount,
                TotalTaxAmount = docModel.TotalTaxAmount,
                BeginDate = docModel.BeginDate,
                EndDate = docModel.EndDate,
                FiscalYear = docModel.FiscalYear,

                CompanyId = docModel.CompanyId
            };
        }
        /// <summary>
        /// Converts each header in order; empty input gives an empty list.
        /// </summary>
        public static List<DepreciationResult> ToGridRecord(this IEnumerable<Depreciation> docModel)
        {
            return docModel.Select(s =>
            {
                return s.ToGridRecord();
            }).ToList();
        }

        /// <summary>
        /// Copies a stored depreciation header to its result form with the same fields ToModel
        /// writes back.
        /// </summary>
        public static DepreciationResult ToGridRecord(this Depreciation docModel)
        {
            return new DepreciationResult()
            {
                Id = docModel.Id,
                CreatedOn = docModel.CreatedOn,
                ModifiedOn = docModel.ModifiedOn,
                CreatedBy = docModel.CreatedBy,
                ModifiedBy = docModel.ModifiedBy,
                IsDelete = docModel.IsDelete,
                AnnualDepreciationAmount = docModel.AnnualDepreciationAmount,
                TotalTaxAmount = docModel.TotalTaxAmount,
                BeginDate = docModel.BeginDate,
                EndDate = docModel.EndDate,
                FiscalYear = docModel.FiscalYear,
                
                CompanyId = docModel.CompanyId
            };
        }

        /// <summary>
        /// Creates a new Expense-type asset from one line of an expense document: the document
        /// supplies the expense id, document id, serial as reference, contact name and published
        /// date, and the line supplies name, accounts, quantity and unit. Price, residual value and
        /// tax life are not set here.
        /// </summary>
        public static FixedAsset ToFixedAsset(this ProductItem productItem, IDocumentModel<ExpenseList, MongoDocument> _document)
        {
            // Debit account names drop every "code / " piece, e.g. code "12611" with name "12611 /
            // Office equipment" becomes "Office equipment", and a null or empty name becomes "";
            // credit names are copied unchanged. Purchase and start date both take the published
            // date, and the asset starts depreciable with nothing brought forward.
            return new FixedAsset()
            {
                ExpenseId = _document.Current.Id,
                ExpenseItemUUID = productItem.ExpenseItemUUID,
                ExpenseDocumentId = _document.Current.DocumentId,

                Name = productItem.ExpenseDescription,

                ExpenseCategoryId = productItem.ExpenseCategoryId,
                ExpenseCategoryNameLocal = productItem.ExpenseCategoryNameLocal,
                ExpenseCategoryNameForeign = productItem.ExpenseCategoryNameForeign,
                ExpenseSystemCode = productItem.ExpenseSystemCode,

                ExpenseDebitId = productItem.ExpenseDebitId,
                ExpenseDebitCode = productItem.ExpenseDebitCode,
                ExpenseDebitNameLocal = string.IsNullOrEmpty(productItem.ExpenseDebitNameLocal) ? "" : productItem.ExpenseDebitNameLocal.Replace(productItem.ExpenseDebitCode + " / ", ""),
                ExpenseDebitNameForeign = string.IsNullOrEmpty(productItem.ExpenseDebitNameForeign) ? "" : productItem.ExpenseDebitNameForeign.Replace(productItem.ExpenseDebitCode + " / ", ""),

                ExpenseCreditId = productItem.ExpenseCreditId,
                ExpenseCreditCode = productItem.ExpenseCreditCode,
                ExpenseCreditNameLocal = productItem.ExpenseCreditNameLocal,
                ExpenseCreditNameForeign = productItem.ExpenseCreditNameForeign,

                Quantity = productItem.Quantity,
                UnitName = productItem.UnitName,

                PurchaseDate = _document.Current.PublishedOn,
                StartDate = _document.Current.PublishedOn,
                ContactName = _document.CurrentJson.ContactName,
                DocumentReference = _document.Current.DocumentSerial,

                DepreciableAsset = true,
                Type = FixedAssetType.Expense,
                AccumulatedDepreciationBroughtForward = 0,

            };
        }

        /// <summary>
        /// Takes a snapshot of the asset's current state as a history row. FixedAssetId links it to
        /// the asset's Id, the history's own Id is left at its default, and IsDelete is false even
        /// when the asset itself is deleted.
        /// </summary>
        public static DepreciationDetailHistory ToDepreciationDetailHistory(this FixedAsset docModel)
        {
            return new DepreciationDetailHistory()
            {
                // Information
                StartDate = docModel.StartDate,

                // Depreciation parameter
                AssetPurchasePrice = docModel.AssetPurchasePrice,
                DepreciableAsset = docModel.DepreciableAsset,
                ResidualValue = docModel.ResidualValue,
                DepreciableAmount = docModel.DepreciableAmount,
                TaxLife = docModel.TaxLife,
                AnnualDepreciationPercent = docModel.AnnualDepreciationPercent,
                AccumulatedDepreciationBroughtForward = docModel.AccumulatedDepreciationBroughtForward,
                AnnualDepreciationAmount = docModel.AnnualDepreciationAmount, // Calculated Field
                DepreciationCalculationStartDate = docModel.DepreciationCalculationStartDate, // Calculated Field
                AccumulatedDepreciationAmount = docModel.AccumulatedDepreciationAmount, // Calculated Field
                TotalDepreciationAmount = docModel.TotalDepreciationAmount, // Calculated Field
                TaxAmount = docModel.TaxAmount, // Calculated Field

                // Asset Info
                SellDate = docModel.SellDate,
                PurchaseDate = docModel.PurchaseDate,
                UnitName = docModel.UnitName,

                CompanyId = docModel.CompanyId,
                CreatedOn = docModel.CreatedOn,
                ModifiedOn = docModel.ModifiedOn,
                CreatedBy = docModel.CreatedBy,
                ModifiedBy = docModel.ModifiedBy,
                IsDelete = false, // Set IsDelete Always false
                Type = docModel.Type,
                Code = docModel.Code,
                Name = docModel.Name,
                DocumentReference = docModel.DocumentReference,


                ExpenseCategoryId = docModel.ExpenseCategoryId,
                ExpenseCategoryNameLocal = docModel.ExpenseCategoryNameLocal,
                ExpenseCategoryNameForeign = docModel.ExpenseCategoryNameForeign,
                ExpenseSystemCode = docModel.ExpenseSystemCode,

                ExpenseDebitId = docModel.ExpenseDebitId,
                ExpenseDebitCode = docModel.ExpenseDebitCode,
                ExpenseDebitNameLocal = docModel.ExpenseDebitNameLocal,
                ExpenseDebitNameForeign = docModel.ExpenseDebitNameForeign,

                ExpenseCreditId = docModel.ExpenseCreditId,
                ExpenseCreditCode = docModel.ExpenseCreditCode,
                ExpenseCreditNameLocal = docModel.ExpenseCreditNameLocal,
                ExpenseCreditNameForeign = docModel.ExpenseCreditNameForeign,

                Quantity = docModel.Quantity,
                Status = docModel.Status,

                ExpenseId = docModel.ExpenseId,
                ExpenseItemUUID = docModel.ExpenseItemUUID,
                ExpenseDocumentId = docModel.ExpenseDocumentId,

                DepreciationBroughtForward = docModel.DepreciationBroughtForward,

                FixedAssetId = docModel.Id,

            };
        }

        /// <summary>
        /// Converts each asset in order; an empty list gives an empty list.
        /// </summary>
        public static List<DepreciationDetailResult> ToDepreciationDetailResult(this List<FixedAsset> docModel)
        {
            return docModel.Select(s =>
            {
                return s.ToDepreciationDetailResult();
            }).ToList();
        }

        /// <summary>
        /// Turns a live asset into a detail result; FixedAssetId carries the asset's Id, while the
        /// result's own Id, DepreciationId, Days and the brought-forward totals stay at their
        /// defaults.
        /// </summary>
        public static DepreciationDetailResult ToDepreciationDetailResult(this FixedAsset docModel)
        {
            return new DepreciationDetailResult()
            {
                // Information
                StartDate = docModel.StartDate,

                // Depreciation parameter
                AssetPurchasePrice = docModel.AssetPurchasePrice,
                DepreciableAsset = docModel.DepreciableAsset,
                ResidualValue = docModel.ResidualValue,
                DepreciableAmount = docModel.DepreciableAmount,
                TaxLife = docModel.TaxLife,
                AnnualDepreciationPercent = docModel.AnnualDepreciationPercent,
                AccumulatedDepreciationBroughtForward = docModel.AccumulatedDepreciationBroughtForward,
                AnnualDepreciationAmount = docModel.AnnualDepreciationAmount, // Calculated Field
                DepreciationCalculationStartDate = docModel.DepreciationCalculationStartDate, // Calculated Field
                AccumulatedDepreciationAmount = docModel.AccumulatedDepreciationAmount, // Calculated Field
                TotalDepreciationAmount = docModel.TotalDepreciationAmount, // Calculated Field
                TaxAmount = docModel.TaxAmount, // Calculated Field

                // Asset Info
                SellDate = docModel.SellDate,
                PurchaseDate = docModel.PurchaseDate,
                UnitName = docModel.UnitName,

                CompanyId = docModel.CompanyId,
                CreatedOn = docModel.CreatedOn,
                ModifiedOn = docModel.ModifiedOn,
                CreatedBy = docModel.CreatedBy,
                ModifiedBy = docModel.ModifiedBy,
                IsDelete = docModel.IsDelete,
                Type = docModel.Type,
                Code = docModel.Code,
                Name = docModel.Name,
                DocumentReference = docModel.DocumentReference,


                ExpenseCategoryId = docModel.ExpenseCategoryId,
                ExpenseCategoryNameLocal = docModel.ExpenseCategoryNameLocal,
                ExpenseCategoryNameForeign = docModel.ExpenseCategoryNameForeign,
                ExpenseSystemCode = docModel.ExpenseSystemCode,

                ExpenseDebitId = docModel.ExpenseDebitId,
                ExpenseDebitCode = docModel.ExpenseDebitCode,
                ExpenseDebitNameLocal = docModel.ExpenseDebitNameLocal,
                ExpenseDebitNameForeign = docModel.ExpenseDebitNameForeign,

                ExpenseCreditId = docModel.ExpenseCreditId,
                ExpenseCreditCode = docModel.ExpenseCreditCode,
                ExpenseCreditNameLocal = docModel.ExpenseCreditNameLocal,
                ExpenseCreditNameForeign = docModel.ExpenseCreditNameForeign,

                Quantity = docModel.Quantity,
                Status = docModel.Status,

                ExpenseId = docModel.ExpenseId,
                ExpenseItemUUID = docModel.ExpenseItemUUID,
                ExpenseDocumentId = docModel.ExpenseDocumentId,

                DepreciationBroughtForward = docModel.DepreciationBroughtForward,

                FixedAssetId = docModel.Id,

            };
        }

        /// <summary>
        /// Converts each history row in order; empty input gives an empty list.
        /// </summary>
        public static List<DepreciationDetailResult> ToDepreciationDetailResult(this IEnumerable<DepreciationDetailHistory> docModel)
        {
            return docModel.Select(s =>
            {
                return s.ToDepreciationDetailResult();
            }).ToList();
        }

        /// <summary>
        /// Turns a history row into a detail result with amounts reset to the brought-forward
        /// position instead of copied. DepreciableAmount is rebuilt as price minus residual,
        /// accumulated depreciation is 0, total depreciation equals the brought-forward amount, and
        /// TaxAmount is price minus that amount. With price 1000, residual 100 and 300 brought
        /// forward: DepreciableAmount 900, TotalDepreciationAmount 300, TaxAmount 700. The
        /// history's Id and FixedAssetUpdateType are kept.
        /// </summary>
        public static DepreciationDetailResult ToDepreciationDetailResult(this DepreciationDetailHistory docModel)
        {
            return new DepreciationDetailResult()
            {
                Id = docModel.Id,
                // Information
                StartDate = docModel.StartDate,

                // Depreciation parameter
                AssetPurchasePrice = docModel.AssetPurchasePrice,
                DepreciableAsset = docModel.DepreciableAsset,
                ResidualValue = docModel.ResidualValue,
                DepreciableAmount = docModel.AssetPurchasePrice - docModel.ResidualValue,
                TaxLife = docModel.TaxLife,
                AnnualDepreciationPercent = docModel.AnnualDepreciationPercent,
                AccumulatedDepreciationBroughtForward = docModel.AccumulatedDepreciationBroughtForward,
                AnnualDepreciationAmount = docModel.AnnualDepreciationAmount, // Calculated Field
                DepreciationCalculationStartDate = docModel.DepreciationCalculationStartDate, // Calculated Field
                AccumulatedDepreciationAmount = 0, // Calculated Field
                TotalDepreciationAmount = docModel.AccumulatedDepreciationBroughtForward, // Calculated Field
                TaxAmount = docModel.AssetPurchasePrice - docModel.AccumulatedDepreciationBroughtForward, // Calculated Field

                // Asset Info
                SellDate = docModel.SellDate,
                PurchaseDate = docModel.PurchaseDate,
                UnitName = docModel.UnitName,

                CompanyId = docModel.CompanyId,
                CreatedOn = docModel.CreatedOn,
                ModifiedOn = docModel.ModifiedOn,
                CreatedBy = docModel.CreatedBy,
                ModifiedBy = docModel.ModifiedBy,
                IsDelete = docModel.IsDelete,
                Type = docModel.Type,
                Code = docModel.Code,
                Name = docModel.Name,
                DocumentReference = docModel.DocumentReference,


                ExpenseCategoryId = docModel.ExpenseCategoryId,
                ExpenseCategoryNameLocal = docModel.ExpenseCategoryNameLocal,
                ExpenseCategoryNameForeign = docModel.ExpenseCategoryNameForeign,
                ExpenseSystemCode = docModel.ExpenseSystemCode,

                ExpenseDebitId = docModel.ExpenseDebitId,
                ExpenseDebitCode = docModel.ExpenseDebitCode,
                ExpenseDebitNameLocal = docModel.ExpenseDebitNameLocal,
                ExpenseDebitNameForeign = docModel.ExpenseDebitNameForeign,

                ExpenseCreditId = docModel.ExpenseCreditId,
                ExpenseCreditCode = docModel.ExpenseCreditCode,
                ExpenseCreditNameLocal = docModel.ExpenseCreditNameLocal,
                ExpenseCreditNameForeign = docModel.ExpenseCreditNameForeign,

                Quantity = docModel.Quantity,
                Status = docModel.Status,

                ExpenseId = docModel.ExpenseId,
                ExpenseItemUUID = docModel.ExpenseItemUUID,
                ExpenseDocumentId = docModel.ExpenseDocumentId,

                DepreciationBroughtForward = docModel.DepreciationBroughtForward,

                FixedAssetId = docModel.FixedAssetId,
                FixedAssetUpdateType = docModel.FixedAssetUpdateType
            };
        }



        /// <summary>
        /// Converts each result in order, passing the same depreciationId to every row; empty input
        /// gives an empty list.
        /// </summary>
        public static List<DepreciationDetail> ToModel(this IEnumerable<DepreciationDetailResult> docModel, long depreciationId = 0)
        {
            return docModel.Select(s =>
            {
                return s.ToModel(depreciationId);
            }).ToList();
        }

        /// <summary>
        /// Builds a stored detail row from its result. A positive depreciationId wins over the one
        /// in docModel, so a caller can attach every row to one header id; 0 (the default) or a
        /// negative value keeps docModel.DepreciationId. E.g. depreciationId 42 with
        /// docModel.DepreciationId 7 stores 42, while 0 stores 7.
        /// </summary>
        public static DepreciationDetail ToModel(this DepreciationDetailResult docModel, long depreciationId = 0)
        {
            return new DepreciationDetail
            {
                // Information
                StartDate = docModel.StartDate,

                // Depreciation parameter
                AssetPurchasePrice = docModel.AssetPurchasePrice,
                DepreciableAsset = docModel.DepreciableAsset,
                ResidualValue = docModel.ResidualValue,
                DepreciableAmount = docModel.DepreciableAmount,
                TaxLife = docModel.TaxLife,
                AnnualDepreciationPercent = docModel.AnnualDepreciationPercent,
                AccumulatedDepreciationBroughtForward = docModel.AccumulatedDepreciationBroughtForward,
                AnnualDepreciationAmount = docModel.AnnualDepreciationAmount, // Calculated Field
                DepreciationCalculationStartDate = docModel.DepreciationCalculationStartDate, // Calculated Field
                AccumulatedDepreciationAmount = docModel.AccumulatedDepreciationAmount, // Calculated Field
                TotalDepreciationAmount = docModel.TotalDepreciationAmount, // Calculated Field
                TaxAmount = docModel.TaxAmount, // Calculated Field
                TotalDepreciationAmountBroughtForward = docModel.TotalDepreciationAmountBroughtForward,
                TaxAmountBroughtForward = docModel.TaxAmountBroughtForward,
                Days = docModel.Days,
                

                // Asset Info
                SellDate = docModel.SellDate,                
                PurchaseDate = docModel.PurchaseDate,
                UnitName = docModel.UnitName,

                Id = docModel.Id,
                CompanyId = docModel.CompanyId,
                CreatedOn = docModel.CreatedOn,
                ModifiedOn = docModel.ModifiedOn,
                CreatedBy = docModel.CreatedBy,
                ModifiedBy = docModel.ModifiedBy,
                IsDelete = docModel.IsDelete,
                Type = docModel.Type,
                Code = docModel.Code,
                Name = docModel.Name,
                DocumentReference = docModel.DocumentReference,


                ExpenseCategoryId = docModel.ExpenseCategoryId,
                ExpenseCategoryNameLocal = docModel.ExpenseCategoryNameLocal,
                ExpenseCategoryNameForeign = docModel.ExpenseCategoryNameForeign,
                ExpenseSystemCode = docModel.ExpenseSystemCode,

                ExpenseDebitId = docModel.ExpenseDebitId,
                ExpenseDebitCode = docModel.ExpenseDebitCode,
                ExpenseDebitNameLocal = docModel.ExpenseDebitNameLocal,
                ExpenseDebitNameForeign = docModel.ExpenseDebitNameForeign,

                ExpenseCreditId = docModel.ExpenseCreditId,
                ExpenseCreditCode = docModel.ExpenseCreditCode,
                ExpenseCreditNameLocal = docModel.ExpenseCreditNameLocal,
                ExpenseCreditNameForeign = docModel.ExpenseCreditNameForeign,

                Quantity = docModel.Quantity,
                Status = docModel.Status,

                ExpenseId = docModel.ExpenseId,
                ExpenseItemUUID = docModel.ExpenseItemUUID,
                ExpenseDocumentId = docModel.ExpenseDocumentId,

                DepreciationBroughtForward = docModel.DepreciationBroughtForward,

                // Depreciation Concat
                DepreciationId = depreciationId > 0 ? depreciationId : docModel.DepreciationId,
                FixedAssetId = docModel.FixedAssetId
            };
        }

        /// <summary>
        /// Returns the non-deleted media of a gallery, sorted, with Path filled in; a null gallery
        /// or a null media collection gives an empty list. The Media objects are changed in place,
        /// so the gallery passed in sees the new Path values and loses its Gallery links too.
        /// </summary>
        public static List<Media> GetMedia(Gallery gallery, ICurrentProfile currentProfile)
        {
            var media = new List<Media>();
            // Both checks are needed, since either null would make the loop below throw.
            if (gallery != null && gallery.Media != null)
            {
                // Paths are set on every item, deleted ones included, before the filter below
                // runs.
                gallery.Media.ToList().ForEach(d =>
                {
                    // Path is the profile's media folder, then the company id, then
                    // "/documents/images/" and the item's Url, e.g. folder +
                    // "5/documents/images/a.png" for company 5.
                    var path = currentProfile.MediaFolder + currentProfile.Company.Id.ToString() + "/documents/images/" + d.Url;
                    // An item whose Url equals its Description, ignoring case, goes under
                    // "/expense/" instead of "/documents/". Both Url and Description are read
                    // here, so each item needs both set.
                    if (d.Url.ToLower() == d.Description.ToLower())
                    {
                        path = path.Replace("/documents/", "/expense/");
                    }
                    // PDF files, found by a case-insensitive ".pdf" ending, go under "/pdfs/"
                    // instead of "/images/". Both rules can apply: Url and Description both
                    // "scan.pdf" give folder + "5/expense/pdfs/scan.pdf".
                    if (d.Url.ToLower().EndsWith(".pdf"))
                    {
                        path = path.Replace("/images/", "/pdfs/");
                    }
                    d.Path = path;
                });
                // Keeps items not marked deleted, ordered by OrderNumber with Id breaking ties, so
                // the first item, which ToGridRecord uses as the asset image, is the live one with
                // the lowest number.
                media = gallery.Media.Where(m => !m.IsDeleted)
                    .OrderBy(o => o.OrderNumber).ThenBy(o => o.Id)
                    .Select(m =>
                    {
                        // Clears each returned item's link back to its gallery; these are the same
                        // objects held in gallery.Media.
                        m.Gallery = null;
                        return m;
                    }).ToList();
            }
            // Never null, so callers can take FirstOrDefault or assign the list directly.
            return media;
        }

        #region Extension Function

        /// <summary>
        /// Maps six asset account ids to their depreciation account counterparts.
        /// </summary>
        public static ChartOfAccountId GetDepreciationSystemCode(this ChartOfAccountId chartOfAccountId)
        {
            switch (chartOfAccountId)
            {
                case ChartOfAccountId.BuildingComputerSystem: return ChartOfAccountId.DepBuildingComputerSystem;
                case ChartOfAccountId.OfficeEquipmentOtherThanIndividual: return ChartOfAccountId.DepOfficeEquipmentOtherThanIndividual;
                case ChartOfAccountId.HoldingComputer: return ChartOfAccountId.DepHoldingComputer;
                case ChartOfAccountId.PurchasePlantNotInSystem: return ChartOfAccountId.DepPurchasePlantNotInSystem;
                case ChartOfAccountId.PurchaseOtherEquipment: return ChartOfAccountId.DepPurchaseOtherEquipment;
                case ChartOfAccountId.AssetLeasedComputerMachine: return ChartOfAccountId.DepAssetLeasedComputerMachine;
                // Any other account gives default(ChartOfAccountId), the enum's zero value.
                default: return default(ChartOfAccountId);
            }
        }
        /// <summary>
        /// True when the account code starts with "126" or "127", e.g. "12611" and "1270" count
        /// while "12810" does not; null or empty gives false.
        /// </summary>
        public static bool IsFixedAssetCOACode(this string code)
        {
            if (string.IsNullOrEmpty(code))
                return false;

            if (code.StartsWith("126") || code.StartsWith("127"))
                return true;

            return false;
        }

        /// <summary>
        /// Returns the tax life for an account. A positive systemCode decides alone and the code
        /// string is then ignored; otherwise a code of at least five characters is matched exactly.
        /// Anything unmatched returns 5.
        /// </summary>
        public static decimal GetTaxLife(this string chartOfAccountCode, int systemCode = 0)
        {
            if (systemCode > 0)
            {
                // E.g. the systemCode for PurchaseOtherEquipment returns 10 even when
                // chartOfAccountCode is "12612"; a positive systemCode with no case here falls
                // through to 5 without looking at the string.
                switch ((ChartOfAccountId)systemCode)
                {
                    case ChartOfAccountId.OfficeEquipmentOtherThanIndividual: return 5;
                    case ChartOfAccountId.BuildingComputerSystem: return 3;
                    case ChartOfAccountId.PurchaseOtherEquipment: return 10;
                    case ChartOfAccountId.HoldingComputer: return 5;
                    case ChartOfAccountId.PurchasePlantNotInSystem: return 5;
                }
            }
            else if (!string.IsNullOrEmpty(chartOfAccountCode) && chartOfAccountCode.Length >= 5)
            {
                // Exact match only: "12612" gives 3 and "12710" gives 10, while "126121" or "1261"
                // fall through to 5.
                switch (chartOfAccountCode)
                {
                    case "12611": return 5;
                    case "12612": return 3;
                    case "12710": return 10;
                    case "12613": return 5;
                    case "12615": return 5;
                }
            }
            // Default tax life for every unmatched case.
            return 5;
        }

        /// <summary>
        /// Says whether the asset is live in the period from beginDate to endDate: it must start,
        /// by GetStartDate, no later than endDate, and be either unsold or sold on or after
        /// beginDate. An asset sold before beginDate gives false; a sale inside or after the period
        /// gives true.
        /// </summary>
        public static bool IsInRange(this DepreciationDetailResult fixedAsset, DateTime beginDate, DateTime endDate)
        {
            // A start equal to endDate still counts as in range.
            if (fixedAsset.GetStartDate() > endDate)
                return false;

            if (fixedAsset.SellDate != null)
            {
                // A sale exactly on beginDate still counts.
                if (fixedAsset.SellDate.Value >= beginDate)
                    return true;
            }

            // Unsold assets that passed the start check are always in range.
            if (fixedAsset.SellDate == null)
                return true;

            // Reached only when the asset was sold before beginDate.
            return false;
        }

        /// <summary>
        /// Date from which depreciation is counted for a result row: StartDate, unless depreciation
        /// is brought forward and a calculation start date is set, in which case that date wins.
        /// Brought forward with the calculation start date null still returns StartDate.
        /// </summary>
        public static DateTime GetStartDate(this DepreciationDetailResult fixedAsset)
        {
            if (!fixedAsset.DepreciationBroughtForward)
            {
                return fixedAsset.StartDate;
            }
            else
            {
                if (fixedAsset.DepreciationCalculationStartDate == null)
                {
                    return fixedAsset.StartDate;
                }
                else
                {
                    return fixedAsset.DepreciationCalculationStartDate.Value;
                }
            }
        }
        /// <summary>
        /// Same rule as the result overload, for a stored asset; keep the two in step when either
        /// changes.
        /// </summary>
        public static DateTime GetStartDate(this FixedAsset fixedAsset)
        {
            if (!fixedAsset.DepreciationBroughtForward)
            {
                return fixedAsset.StartDate;
            }
            else
            {
                if (fixedAsset.DepreciationCalculationStartDate == null)
                {
                    return fixedAsset.StartDate;
                }
                else
                {
                    return fixedAsset.DepreciationCalculationStartDate.Value;
                }
            }
        }

        /// <summary>
        /// True when any listed field differs between the two assets, checked in order and stopping
        /// at the first difference. Fields not listed, such as Note, SerialNumber, LocationName,
        /// ContactName, Code, Description, AnnualDepreciationPercent, ExpenseSystemCode, the debit
        /// and credit codes and the credit account names, can change without this returning true.
        /// </summary>
        public static bool IsEffectToDepreciation(this FixedAsset fixedAsset, FixedAsset updatefixedAsset)
        {
            // Strings compare by value, so null against "" counts as a change.
            if (fixedAsset.Name != updatefixedAsset.Name)
                return true;

            if (fixedAsset.Quantity != updatefixedAsset.Quantity)
                return true;

            if (fixedAsset.UnitName != updatefixedAsset.UnitName)
                return true;

            if (fixedAsset.PurchaseDate != updatefixedAsset.PurchaseDate)
                return true;


            if (fixedAsset.IsDelete != updatefixedAsset.IsDelete)
                return true;

            if (fixedAsset.DepreciableAsset != updatefixedAsset.DepreciableAsset)
                return true;

            if (fixedAsset.StartDate != updatefixedAsset.StartDate)
                return true;

            if (fixedAsset.AssetPurchasePrice != updatefixedAsset.AssetPurchasePrice)
                return true;

            if (fixedAsset.ResidualValue != updatefixedAsset.ResidualValue)
                return true;

            if (fixedAsset.TaxLife != updatefixedAsset.TaxLife)
                return true;

            if (fixedAsset.AccumulatedDepreciationBroughtForward != updatefixedAsset.AccumulatedDepreciationBroughtForward)
                return true;

            // Nullable dates: null against a set date is a change, two nulls are not.
            if (fixedAsset.DepreciationCalculationStartDate != updatefixedAsset.DepreciationCalculationStartDate)
                return true;

            if (fixedAsset.SellDate != updatefixedAsset.SellDate)
                return true;

            if (fixedAsset.SellPrice != updatefixedAsset.SellPrice)
                return true;


            if (fixedAsset.AccumulatedDepreciationAmount != updatefixedAsset.AccumulatedDepreciationAmount)
                return true;

            if (fixedAsset.TaxAmount != updatefixedAsset.TaxAmount)
                return true;


            if (fixedAsset.ExpenseCategoryId != updatefixedAsset.ExpenseCategoryId)
                return true;
            if (fixedAsset.ExpenseCategoryNameLocal != updatefixedAsset.ExpenseCategoryNameLocal)
                return true;
            if (fixedAsset.ExpenseCategoryNameForeign != updatefixedAsset.ExpenseCategoryNameForeign)
                return true;
            if (fixedAsset.ExpenseDebitId != updatefixedAsset.ExpenseDebitId)
                return true;
            if (fixedAsset.ExpenseDebitNameLocal != updatefixedAsset.ExpenseDebitNameLocal)
                return true;
            if (fixedAsset.ExpenseDebitNameForeign != updatefixedAsset.ExpenseDebitNameForeign)
                return true;
            if (fixedAsset.ExpenseCreditId != updatefixedAsset.ExpenseCreditId)
                return true;

            // Any status change counts, e.g. Active to any other status.
            if (fixedAsset.Status != updatefixedAsset.Status)
                return true;


            if (fixedAsset.DocumentSerial != updatefixedAsset.DocumentSerial)
                return true;

            // None of the listed fields differ.
            return false;
        }



        /// <summary>
        /// Deep copy through a Json.NET round trip: the copy shares no object references with obj
        /// and holds only what Json.NET serializes with its default settings. A null obj gives
        /// null.
        /// </summary>
        public static FixedAsset Clone(this FixedAsset obj)
        {
            return JsonConvert.DeserializeObject<FixedAsset>(JsonConvert.SerializeObject(obj));
        }
        #endregion
    }

}
