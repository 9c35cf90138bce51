/*
 * Manages fixed-asset records for the signed-in company: it creates, edits, soft-deletes and lists
 * assets, changes their status (sold, donated or destroyed, back to registered), and handles the
 * files attached to them. Every query is scoped to the current profile's company id, and records
 * flagged IsDelete are left out unless a method says otherwise. After a successful save, most
 * write paths do three things in order: they notify the rules compiler service where the change
 * matters, record a depreciation-detail history row through HandleFixedAssetHistory, and push a
 * Base64 JSON snapshot of the asset to clients through EnqueueMessage. Attachments and the asset
 * image each live in their own Gallery of Media rows. Files are either bundled into a new asset as
 * it is created, or uploaded and linked to an existing asset by id.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Core.Util;
using Nancy;
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Dallanix.Logic.Exceptions;
using Dallanix.Data.Handlers.Documents;
using PagedList;
using DepreciationDetail = Dallanix.Data.Models.DepreciationDetail;

namespace Dallanix.Logic.Logics
{
    /// <summary>
    /// Coordinates the data handlers, the rules compiler service and the web socket for asset
    /// operations. It holds no state of its own beyond the injected collaborators, so company and
    /// user identity always come from _currentProfile at the time of each call.
    /// </summary>
    public class FixedAssetLogic : IFixedAssetLogic
    {
        /// <summary>
        /// Source of the company id used to filter every query and of the user id stamped into
        /// CreatedBy, ModifiedBy and Media.UserId.
        /// </summary>
        private ICurrentProfile _currentProfile;
        private IDataHandler<FixedAsset> _dataHandlerFixedAsset;
        private IDataHandler<Media> _mediaHandler;
        private IDataHandler<Gallery> _galleryHandler;
        private IDataHandler<Depreciation> _dataHandlerDepreciation;
        private IDataHandler<DepreciationDetailHistory> _dataHandlerDepreciationDetailHistory;
        private IDataHandler<DepreciationDetail> _dataHandlerDepreciationDetail;

        /// <summary>
        /// Notified with a DocumentModel whose CurrentJson is an empty MongoDocument, on delete and
        /// on sale, donation or destruction, and when a sold or donated/destroyed asset returns to
        /// Registered.
        /// </summary>
        private readonly IRulesComplierService<FixedAsset, MongoDocument> _rulesComplierService;
        /// <summary>
        /// Used only by EnqueueMessage to broadcast asset changes to the company's connected
        /// clients.
        /// </summary>
        protected IWebSocket _webSocket;

        public FixedAssetLogic(ICurrentProfile currentProfile, IDataHandler<FixedAsset> dataHandlerFixedAsset
        , IDataHandler<Media> mediaHandler, IDataHandler<Gallery> galleryHandler, IWebSocket webSocket
        , IDataHandler<Depreciation> dataHandlerDepreciation, IDataHandler<DepreciationDetailHistory> dataHandlerDepreciationDetailHistory
        , IDataHandler<DepreciationDetail> dataHandlerDepreciationDetail
        , IRulesComplierService<FixedAsset, MongoDocument> rulesComplierService)
        {
            _currentProfile = currentProfile;
            _dataHandlerFixedAsset = dataHandlerFixedAsset;
            _mediaHandler = mediaHandler;
            _galleryHandler = galleryHandler;

            _webSocket = webSocket;
            _dataHandlerDepreciation = dataHandlerDepreciation;
            _dataHandlerDepreciationDetailHistory = dataHandlerDepreciationDetailHistory;
            _dataHandlerDepreciationDetail = dataHandlerDepreciationDetail;
            _rulesComplierService = rulesComplierService;
        }

        /// <summary>
        /// Runs on a worker thread. It validates the code, builds a FixedAsset from the result
        /// model, saves it, and then writes history and broadcasts. Returns the saved asset as a
        /// grid record, or null when the handler reports that no rows were saved. A duplicate code
        /// throws AssetCodeDuplicate in both modes.
        /// </summary>
        public Task<FixedAssetResult> CreateUpdateAsync(CreateUpdateMode mode, FixedAssetResult model)
        {
            return Task.Run(async() =>
            {
                var document = new FixedAsset();
                // Only filled in the edit branch, where it becomes a snapshot of the asset before
                // the edit; in add mode it stays an empty placeholder.
                var oldAssetDepreciationHistory = new FixedAsset();
                if (mode == CreateUpdateMode.Add)
                {
                    // A null or empty code skips the uniqueness check, so any number of assets may
                    // share an empty code.
                    if (!string.IsNullOrEmpty(model.Code))
                    {
                        var existsItem = _dataHandlerFixedAsset.Find(c => c.CompanyId == _currentProfile.Company.Id
                            && c.IsDelete == false
                            && c.Code == model.Code);
                        if(existsItem != null)
                        {
                            throw new FlowAdvanceException(ExceptionCode.AssetCodeDuplicate, Data.Exceptions.MessageTypes.Error, ExceptionCode.AssetCodeDuplicate.ToString(), null);
                        }
                    }

                    // Turns the posted Attachments and AssetImageResult into new Gallery objects
                    // on the model before it is converted, so they travel with the new asset.
                    model = _handleAttachment(mode, model);
                    model = _handleAssetImage(mode, model);
                    model.CompanyId = _currentProfile.Company.Id;
                    model.CreatedBy = _currentProfile.User.Id;
                    model.ModifiedBy = _currentProfile.User.Id;
                    model.CreatedOn = DateTime.Now;
                    model.ModifiedOn = DateTime.Now;
                    // A new asset always starts with zero accumulated depreciation, whatever the
                    // client sent.
                    model.AccumulatedDepreciationAmount = 0m;

                    document = model.ToModel();
                }
                else
                {
                    if (!string.IsNullOrEmpty(model.Code))
                    {
                        // Same uniqueness rule as in add mode, except the asset's own id is
                        // excluded so that saving it unchanged does not collide with itself.
                        var existsItem = _dataHandlerFixedAsset.Find(c => c.CompanyId == _currentProfile.Company.Id
                            && c.IsDelete == false
                            && c.Code == model.Code
                            && c.Id != model.Id);
                        if (existsItem != null)
                        {
                            throw new FlowAdvanceException(ExceptionCode.AssetCodeDuplicate, Data.Exceptions.MessageTypes.Error, ExceptionCode.AssetCodeDuplicate.ToString(), null);
                        }
                    }

                    // The stored asset must exist, belong to this company and not be soft-deleted;
                    // otherwise the edit fails with DocumentCannotBeSaved.
                    var oldAsset = _dataHandlerFixedAsset.Find(c => c.CompanyId == _currentProfile.Company.Id
                        && c.IsDelete == false && c.Id == model.Id);

                    if (oldAsset == null)
                    {
                        throw new FlowAdvanceException(ExceptionCode.DocumentCannotBeSaved, Data.Exceptions.MessageTypes.Error, ExceptionCode.DocumentCannotBeSaved.ToString());
                    }

                    // The clone is taken before ToModel(oldAsset) merges the edit, so the later
                    // IsEffectToDepreciation comparison sees the pre-edit values even if ToModel
                    // changes oldAsset.
                    oldAssetDepreciationHistory = oldAsset.Clone();
                    model.ModifiedBy = _currentProfile.User.Id;
                    model.ModifiedOn = DateTime.Now;

                    document = model.ToModel(oldAsset);
                }

                // Save returns a count; zero means nothing was stored, and then the method returns
                // null without writing history or broadcasting.
                if (_dataHandlerFixedAsset.Save(mode, document) > 0)
                {
                    if (mode == CreateUpdateMode.Add)
                    {
                        HandleFixedAssetHistory(document, FixedAssetUpdateType.Add);
                    }
                    else if (mode == CreateUpdateMode.Edit)
                    {
                        // An edit writes a history row only when the change affects depreciation;
                        // other edits are saved without history.
                        if (oldAssetDepreciationHistory.IsEffectToDepreciation(document))
                        {
                            HandleFixedAssetHistory(document, FixedAssetUpdateType.Edit);
                        }
                    }
                    FixedAssetResult result = document.ToGridRecord(_currentProfile);

                    // The returned task is not awaited, so the result goes back to the caller
                    // without waiting for the broadcast, and broadcast errors are logged inside
                    // EnqueueMessage.
                    EnqueueMessage(result, mode == CreateUpdateMode.Add ? MessageMode.Add : MessageMode.Update);
                    return result;
                }

                return null;
            });
        }

        /// <summary>
        /// Builds one company-scoped query and narrows it by date range, free-text search and the
        /// generic column filters. It then pages the query and also reports the total count and the
        /// summed purchase price over all matching rows, not just the current page.
        /// </summary>
        public Task<FixedAssetListResult> FindResultByAsync(DocumentQuery _searchQuery)
        {
            return Task.Run(() =>
            {
                // The include expressions load both galleries and their Media, so ToGridRecord can
                // show attachments and images without further queries.
                var _dataHandlerDocumentPaging = _dataHandlerFixedAsset.GetQuery((doc) =>
                doc.CompanyId == _currentProfile.Company.Id
                && doc.IsDelete == false,
                doc => doc.Gallery,
                doc => doc.Gallery.Media,
                doc => doc.AssetImageGallery,
                doc => doc.AssetImageGallery.Media);

                // Both dates are needed, and the range is inclusive at both ends on StartDate.
                // Setting Range to NoLimit changes the caller's query object, presumably so that
                // the generic Filter applies no range of its own on top of the explicit dates.
                if (_searchQuery.StartDate != null && _searchQuery.EndDate != null)
                {
                    _dataHandlerDocumentPaging = _dataHandlerDocumentPaging.Where(doc => (doc.StartDate >= _searchQuery.StartDate && doc.StartDate <= _searchQuery.EndDate.Value));
                    _searchQuery.Range = DataRange.NoLimit;
                }

                // The "searchString" pseudo-column matches by substring against code, name,
                // contact name or serial number.
                var searchTextFilter = _searchQuery.Filter.FirstOrDefault(c => c.ColumnName == "searchString");
                if (searchTextFilter != null)
                {
                    _dataHandlerDocumentPaging = _dataHandlerDocumentPaging.Where((doc) => doc.Code.Contains(searchTextFilter.ColumnValue)
                    || doc.Name.Contains(searchTextFilter.ColumnValue)
                    || doc.ContactName.Contains(searchTextFilter.ColumnValue)
                    || doc.SerialNumber.Contains(searchTextFilter.ColumnValue));
                    // The searchString entry is removed from the caller's filter list, so the
                    // generic Filter below does not treat it as a real column.
                    _searchQuery.Filter = _searchQuery.Filter.Where(c => c.ColumnName != searchTextFilter.ColumnName).ToList();
                }

                _dataHandlerDocumentPaging = Data.Handlers.Documents.SimpleQueryExtensions.Filter(_searchQuery, _dataHandlerDocumentPaging);

                // Paging happens only when both CurrentPage and PageSize are given; otherwise
                // every matching row is loaded.
                var itemsOnPage = (_searchQuery.CurrentPage != null && _searchQuery.PageSize != null ?
                    _dataHandlerDocumentPaging.ToPagedList(_searchQuery.CurrentPage.Value, _searchQuery.PageSize.Value).ToList() :
                    _dataHandlerDocumentPaging.ToList());
                // Count and Sum run on the full filtered query. The Sum is skipped when there are
                // no rows, so TotalBuy is 0 for an empty result.
                var total = _dataHandlerDocumentPaging.Count();
                var TotalBuy = total == 0 ? 0m : _dataHandlerDocumentPaging.Sum(s => s.AssetPurchasePrice);
                return new FixedAssetListResult()
                {
                    CurrentPage = _searchQuery.CurrentPage ?? 0,
                    List = itemsOnPage.ToGridRecord(_currentProfile),
                    Total = total,
                    TotalBuy = TotalBuy
                };
            });
        }

        /// <summary>
        /// Soft delete: the row is kept with IsDelete set, so later company queries that filter on
        /// IsDelete no longer return it. Throws DocumentCannotBeSaved when the asset is missing or
        /// already deleted, and returns false if the save stores nothing.
        /// </summary>
        public Task<bool> DeleteAsync(long documentId)
        {
            return Task.Run(() =>
            {
                var document = _dataHandlerFixedAsset.Find(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && c.Id == documentId);

                if (document == null)
                {
                    throw new FlowAdvanceException(ExceptionCode.DocumentCannotBeSaved, Data.Exceptions.MessageTypes.Error, ExceptionCode.DocumentCannotBeSaved.ToString());
                }

                document.IsDelete = true;

                if (_dataHandlerFixedAsset.Save(CreateUpdateMode.Edit, document) > 0)
                {
                    var DocumentModel = new DocumentModel<FixedAsset, MongoDocument>
                    {
                        Current = document,
                        CurrentJson = new MongoDocument()
                    };

                    // The rules service is told about the deletion as an Edit, because the row is
                    // updated rather than removed.
                    _rulesComplierService.Notify(DocumentModel, CreateUpdateMode.Edit, DocumentTypes.FixedAsset);

                    HandleFixedAssetHistory(document, FixedAssetUpdateType.Delete);
                    var result = document.ToGridRecord(_currentProfile);

                    EnqueueMessage(result, MessageMode.Delete);
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Bulk insert used by other flows. Each item is stamped with company, user and time, set
        /// to Registered with no sell date, and starts with zero accumulated depreciation. History
        /// rows are written per item only after the batch save reports rows. It returns the same
        /// list instance, or null when nothing was saved.
        /// </summary>
        public List<FixedAsset> CreateAssets(List<FixedAsset> items)
        {
            foreach (var item in items)
            {
                item.CompanyId = _currentProfile.Company.Id;
                item.CreatedBy = _currentProfile.User.Id;
                item.ModifiedBy = _currentProfile.User.Id;
                item.CreatedOn = DateTime.Now;
                item.ModifiedOn = DateTime.Now;
                item.Status = FixedAssetStatus.Registered;
                item.SellDate = null;
                item.AccumulatedDepreciationAmount = 0m;
            }

            var arrayPurchaseItems = items.ToArray();
            if (_dataHandlerFixedAsset.Save(CreateUpdateMode.Add, arrayPurchaseItems) > 0)
            {
                arrayPurchaseItems.ToList().ForEach(fixedAsset =>
                {
                    HandleFixedAssetHistory(fixedAsset, FixedAssetUpdateType.Add);
                });

                return items;
            }

            return null;
        }

        /// <summary>
        /// Bulk save with no stamping, history, notification or broadcast; the items are stored
        /// exactly as passed. Returns the same list, or null when the save reports no rows.
        /// </summary>
        public List<FixedAsset> UpdateAssets(List<FixedAsset> items)
        {
            if (_dataHandlerFixedAsset.Save(CreateUpdateMode.Edit, items.ToArray()) > 0)
            {
                return items;
            }

            return null;
        }

        /// <summary>
        /// Sets a new status on an existing asset and always clears SellDate and SellPrice. Moving
        /// back to None or Registered is allowed only from Sell, Selled or DonatedOrDestroyed; any
        /// other target status is accepted from any current status.
        /// </summary>
        public Task<bool> ChangeStatusAsync(long refDocumentId, FixedAssetStatus newStatus)
        {
            return Task.Run(() =>
            {
                var document = FindAssetsById(refDocumentId);
                if (document == null)
                {
                    throw new Exception("Document does not exists.");
                }

                // The previous status is kept so that the condition below and the rules
                // notification can tell which kind of transition happened.
                var status = document.Status;
                var invalidStatus = new List<FixedAssetStatus>()
                {
                    FixedAssetStatus.Sell, FixedAssetStatus.Selled, FixedAssetStatus.DonatedOrDestroyed
                };

                // For example, a Selled asset asked to go to None passes the check and becomes
                // Registered. A Registered asset asked to go to Registered fails it and throws,
                // and so does one in None.
                if (new List<FixedAssetStatus>() { FixedAssetStatus.None, FixedAssetStatus.Registered }.Contains(newStatus) && !invalidStatus.Contains(status))
                {
                    throw new Exception("status not allow to add payment");
                }

                // None is never stored by this method; it is treated as a request for Registered.
                if (newStatus == FixedAssetStatus.None)
                {
                    newStatus = FixedAssetStatus.Registered;
                }

                //set blank for clear data
                document.SellDate = null;
                document.SellPrice = null;

                document.Status = newStatus;

                if (_dataHandlerFixedAsset.Save(CreateUpdateMode.Edit, document) > 0)
                {
                    HandleFixedAssetHistory(document, FixedAssetUpdateType.Edit);
                    var result = document.ToGridRecord(_currentProfile);

                    // Only a return to Registered from Selled or DonatedOrDestroyed notifies the
                    // rules service, with the old status passed as an int. A return from Sell and
                    // every other change skip the notification.
                    if (
                        (newStatus == FixedAssetStatus.Registered && status == FixedAssetStatus.Selled)
                        || (newStatus == FixedAssetStatus.Registered && status == FixedAssetStatus.DonatedOrDestroyed)
                        )
                    {
                        var DocumentModel = new DocumentModel<FixedAsset, MongoDocument>
                        {
                            Current = document,
                            CurrentJson = new MongoDocument()
                        };

                        _rulesComplierService.Notify(DocumentModel, CreateUpdateMode.Edit, DocumentTypes.FixedAsset, (int)status);
                    }

                    EnqueueMessage(result, MessageMode.Update);
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Records a sale. It is allowed only from None, Registered or Sell; it copies the sell
        /// date, price, total depreciation and tax from the model and sets the status to Selled.
        /// Returns false if the save stores nothing, and throws for a missing asset or a disallowed
        /// status.
        /// </summary>
        public Task<bool> AddPayment(long assetId, FixedAsset fixedAssetModel)
        {
            return Task.Run(() =>
            {
                var document = FindAssetsById(assetId);
                if (document == null)
                {
                    throw new Exception("Document does not exists.");
                }

                if (!new List<FixedAssetStatus>() { FixedAssetStatus.None, FixedAssetStatus.Registered, FixedAssetStatus.Sell }.Contains(document.Status))
                {
                    throw new Exception("status not allow to add payment");
                }

                // The status before the sale is passed to the rules service, so it can tell a sale
                // from Registered apart from one from Sell.
                var status = document.Status;

                document.Status = FixedAssetStatus.Selled;
                document.SellDate = fixedAssetModel.SellDate;
                document.SellPrice = fixedAssetModel.SellPrice;
                document.TotalDepreciationAmount = fixedAssetModel.TotalDepreciationAmount;

                document.TaxAmount = fixedAssetModel.TaxAmount;

                if (_dataHandlerFixedAsset.Save(CreateUpdateMode.Edit, document) > 0)
                {
                    //only for notify
                    var DocumentModel = new DocumentModel<FixedAsset, MongoDocument>
                    {
                        Current = document,
                        CurrentJson = new MongoDocument()
                    };

                    _rulesComplierService.Notify(DocumentModel, CreateUpdateMode.Edit, DocumentTypes.FixedAsset, (int)status);

                    // The history row is recorded as CancelAsset, not as Edit.
                    HandleFixedAssetHistory(document, FixedAssetUpdateType.CancelAsset);
                    var result = document.ToGridRecord(_currentProfile);
                    EnqueueMessage(result, MessageMode.Update);
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Same flow as AddPayment but marks the asset DonatedOrDestroyed. The sell price is forced
        /// to 0 while the date, total depreciation and tax come from the model, and the history row
        /// is recorded as Destroy.
        /// </summary>
        public Task<bool> AddDonateDestroy(long assetId, FixedAsset fixedAssetModel)
        {
            return Task.Run(() =>
            {
                var document = FindAssetsById(assetId);
                if (document == null)
                {
                    throw new Exception("Document does not exists.");
                }

                if (!new List<FixedAssetStatus>() { FixedAssetStatus.None, FixedAssetStatus.Registered, FixedAssetStatus.Sell }.Contains(document.Status))
                {
                    throw new Exception("status not allow to Add DonateDestroy");
                }

                var status = document.Status;

                document.Status = FixedAssetStatus.DonatedOrDestroyed;
                document.SellDate = fixedAssetModel.SellDate;
                document.TotalDepreciationAmount = fixedAssetModel.TotalDepreciationAmount;
                document.TaxAmount = fixedAssetModel.TaxAmount;
                document.SellPrice = 0m;

                if (_dataHandlerFixedAsset.Save(CreateUpdateMode.Edit, document) > 0)
                {
                    //only for notify
                    var DocumentModel = new DocumentModel<FixedAsset, MongoDocument>
                    {
                        Current = document,
                        CurrentJson = new MongoDocument()
                    };

                    _rulesComplierService.Notify(DocumentModel, CreateUpdateMode.Edit, DocumentTypes.FixedAsset, (int)status);

                    HandleFixedAssetHistory(document, FixedAssetUpdateType.Destroy);
                    var result = document.ToGridRecord(_currentProfile);
                    EnqueueMessage(result, MessageMode.Update);
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Non-deleted assets of this company that came from the given expense.
        /// </summary>
        public List<FixedAsset> FindAssetsFromExpense(long expenseId)
        {
            return _dataHandlerFixedAsset.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && c.ExpenseId == expenseId).ToList();
        }

        /// <summary>
        /// Like FindAssetsFromExpense but also returns soft-deleted assets.
        /// </summary>
        public List<FixedAsset> FindAssetsFromExpenseWithDelete(long expenseId)
        {
            return _dataHandlerFixedAsset.FindList(c => c.CompanyId == _currentProfile.Company.Id && c.ExpenseId == expenseId).ToList();
        }

        /// <summary>
        /// Returns null when the id is unknown, belongs to another company or is soft-deleted; the
        /// status-changing methods rely on that null to throw.
        /// </summary>
        public FixedAsset FindAssetsById(long assetId)
        {
            return _dataHandlerFixedAsset.Find(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false && c.Id == assetId);
        }

        /// <summary>
        /// Writes a DepreciationDetailHistory row for the asset with the given update type and the
        /// current time. It does so only when the company already has at least one non-deleted
        /// Depreciation record, so changes made before any depreciation exists leave no history.
        /// </summary>
        public void HandleFixedAssetHistory(FixedAsset fixedAsset, FixedAssetUpdateType fixedAssetUpdateType)
        {
            var hadDepreciation = _dataHandlerDepreciation.GetQuery(c => c.CompanyId == _currentProfile.Company.Id && c.IsDelete == false).Count() > 0;
            if (hadDepreciation)
            {
                var depreciationDetailHistory = fixedAsset.ToDepreciationDetailHistory();
                depreciationDetailHistory.FixedAssetUpdateType = fixedAssetUpdateType;
                depreciationDetailHistory.CreatedOn = DateTime.Now;
                _dataHandlerDepreciationDetailHistory.Save(CreateUpdateMode.Add, depreciationDetailHistory);
            }
        }

        #region asset image
        /// <summary>
        /// In add mode only, wraps the single posted image in a new Gallery as its only Media. The
        /// image is stamped with company, user and time and gets OrderNumber 1. Edits ignore
        /// AssetImageResult here.
        /// </summary>
        protected FixedAssetResult _handleAssetImage(CreateUpdateMode mode, FixedAssetResult document)
        {
            if (mode == CreateUpdateMode.Add)
            {
                if (document.AssetImageResult != null)
                {
                    document.AssetImageGallery = new Gallery();

                    var media = document.AssetImageResult;
                    media.CompanyId = _currentProfile.Company.Id;
                    media.CreatedOn = DateTime.Now;
                    media.IsDeleted = false;
                    media.UserId = _currentProfile.User.Id;
                    media.OrderNumber = 1;
                    media.IsDisplay = true;

                    document.AssetImageGallery.Media = new List<Media>() { media };
                }
            }

            return document;
        }

        /// <summary>
        /// Links uploaded media to an existing asset's image gallery, creating the gallery first if
        /// the asset has none. All files in one call get the same OrderNumber. The Media objects
        /// passed in are updated in place and saved; the method itself returns null in every case.
        /// </summary>
        public List<Media> SaveUploadAssetImage(long documentId, IList<Media> _fileInfo)
        {
            if (_fileInfo != null)
            {
                // A nonzero OrderNumber on the first file is kept as given; 0 or a null first
                // entry means "pick the next number".
                int orderNumber = _fileInfo.FirstOrDefault()?.OrderNumber ?? 0;
                var doc = _dataHandlerFixedAsset.Find(c => c.CompanyId == _currentProfile.Company.Id
                    && c.Id == documentId && c.IsDelete == false, g => g.AssetImageGallery);

                // A new gallery is saved first so that it has an Id, and then the asset is saved
                // again to store AssetImageGalleryId before any media reference it.
                if (doc.AssetImageGallery == null)
                {
                    doc.AssetImageGallery = new Gallery();
                    _galleryHandler.Save(CreateUpdateMode.Add, doc.AssetImageGallery);

                    doc.AssetImageGalleryId = doc.AssetImageGallery.Id;
                    _dataHandlerFixedAsset.Save(CreateUpdateMode.Edit, doc);
                }
                else if (orderNumber == 0)
                {
                    var ordered = _mediaHandler.FindList(c => c.GalleryId == doc.AssetImageGallery.Id
                        && c.IsDeleted == false && c.OrderNumber != null).OrderByDescending(o => o.OrderNumber).FirstOrDefault()?.OrderNumber;
                    // For example, if the gallery's highest non-deleted OrderNumber is 3, the new
                    // files get 4. With no numbered media the number stays 0. When a new gallery
                    // was just created this lookup is skipped and the number from the first file
                    // is used.
                    orderNumber = ordered == null ? 0 : (ordered + 1) ?? 0;
                }

                foreach (var file in _fileInfo)
                {
                    file.OrderNumber = orderNumber;
                    file.IsDeleted = false;
                    file.IsDisplay = true;
                    file.GalleryId = doc.AssetImageGallery.Id;
                    file.CreatedOn = DateTime.Now;
                    file.CompanyId = _currentProfile.Company.Id;
                    file.UserId = _currentProfile.User.Id;
                }

                _mediaHandler.Save(CreateUpdateMode.Add, _fileInfo.ToArray());
            }

            return null;
        }

        /// <summary>
        /// Stores each uploaded file under "{companyId}/documents/" and builds a Media for it. The
        /// media are linked to the asset only when documentId is positive; otherwise they are just
        /// returned for the caller to attach later. Only the first Media is returned.
        /// </summary>
        public Media UploadAssetImage(long documentId, List<HttpFile> files)
        {
            FileUploadHelper.FileUploadSettings fileSettings = new FileUploadHelper.FileUploadSettings();

            fileSettings.PathPrefix = _currentProfile.Company.Id.ToString() + "/documents/";
            fileSettings.SubPaths.Add("", new FileUploadHelper.UploadConfiguration());
            fileSettings.ThumbPath = "";

            var _fileInfo = new List<Media>();

            foreach (var fileUploaded in files)
            {
                var media = new Media();
                var fileInfo = FileUploadHelper.UploadFile(fileUploaded.Value, fileSettings, fileUploaded.Name);

                media.Url = fileInfo.FileName;
                media.Description = fileInfo.OriginalName;
                media.MediaType = (int)fileInfo.MediaType;
                media.CreatedOn = DateTime.Now;
                media.IsDeleted = false;
                // The public path lives under MediaFolder in an images folder; for example,
                // company 7 uploading "a.pdf" gets MediaFolder + "7/documents/pdfs/a.pdf" after
                // the replace below.
                media.Path = _currentProfile.MediaFolder + _currentProfile.Company.Id.ToString() + "/documents/images/" + fileInfo.FileName;
            if (fileInfo.FileName.ToLower().EndsWith(".pdf")) //for fix paht mark
            {
                media.Path = media.Path.Replace("/images/", "/pdfs/");
            }

                _fileInfo.Add(media);
            }

            if (documentId > 0)
            {
                SaveUploadAssetImage(documentId, _fileInfo);
            }

            return _fileInfo.FirstOrDefault();
        }

        /// <summary>
        /// When mediaId is positive, the stored Url replaces the fileName argument and the Media
        /// row is soft-deleted before the physical file is removed. With mediaId 0, only the file
        /// named by the caller is deleted.
        /// </summary>
        public Task<bool> DeleteAssetImage(long mediaId, string fileName)
        {
            return Task.Run(() =>
            {
                if (mediaId > 0)
                {
                    var selectedMedia = _mediaHandler.Find(m => m.Id == mediaId && m.CompanyId == _currentProfile.Company.Id);
                    fileName = selectedMedia.Url;
                    selectedMedia.IsDeleted = true;
                    _mediaHandler.Save(CreateUpdateMode.Edit, selectedMedia);
                }
                FileUploadHelper.FileUploadSettings fileSettings = new FileUploadHelper.FileUploadSettings();

                fileSettings.PathPrefix = _currentProfile.Company.Id.ToString() + "/documents/";
                fileSettings.SubPaths.Add("", new FileUploadHelper.UploadConfiguration());
                fileSettings.ThumbPath = "";

                FileUploadHelper.DeletFile(fileSettings, fileName);
                return true;
            });
        }

        /// <summary>
        /// Streams a stored image by media id and passes back its original name through filename.
        /// An unknown id, or an id of 0 or less, yields an empty stream and an empty name.
        /// </summary>
        public Stream DowloadAssetImage(long mediaId, out string filename)
        {
            filename = string.Empty;
            
            if (mediaId > 0)
            {
                var doc = _mediaHandler.Find(m => m.Id == mediaId && m.CompanyId == _currentProfile.Company.Id);
                if (doc != null)
                {
                    filename = doc.Description;

                    FileDownloadHelper.FileDownloadSettings fileSettings = new FileDownloadHelper.FileDownloadSettings();
                    fileSettings.CompanyName = _currentProfile.Company.NameLocal;
                    fileSettings.PathPrefix = _currentProfile.Company.Id.ToString() + "/documents/";
                    // A Url equal to its Description (ignoring case) is read from the expense
                    // folder instead; for company 42 the prefix "42/documents/" becomes
                    // "42/expense/".
                    if (doc.Url.ToLower() == doc.Description.ToLower())
                    {
                        fileSettings.PathPrefix = fileSettings.PathPrefix.Replace("/documents/", "/expense/"); //for fix paht mark
                    }

                    return new System.IO.MemoryStream(FileDownloadHelper.DownloadFileToByteArray(doc.Url, fileSettings, doc.Description));
                }
            }

            return new MemoryStream();
        }
        #endregion

        #region attachment

        /// <summary>
        /// In add mode with attachments present, collects them into a new Gallery and numbers them
        /// 1, 2, 3 … in list order. In edit mode, or when Attachments is null, the model is
        /// returned unchanged.
        /// </summary>
        protected FixedAssetResult _handleAttachment(CreateUpdateMode mode, FixedAssetResult document)
        {
            if (document.Attachments != null)
            {
                if (mode == CreateUpdateMode.Add)
                {
                    int ordinal = 0;
                    document.Gallery = new Gallery();

                    var attachments = document.Attachments.Select(m =>
                    {
                        m.CompanyId = _currentProfile.Company.Id;
                        m.CreatedOn = DateTime.Now;
                        m.IsDeleted = false;
                        m.UserId = _currentProfile.User.Id;
                        // The counter is captured by the Select lambda, and ToList runs it exactly
                        // once per item, so the numbers are consecutive from 1.
                        m.OrderNumber = ++ordinal;
                        m.IsDisplay = true;
                        return m;
                    }).ToList();

                    document.Gallery.Media = attachments;
                }
            }

            return document;
        }

        /// <summary>
        /// Same logic as SaveUploadAssetImage, but it uses the asset's attachment Gallery and
        /// GalleryId. A missing gallery is created and saved before the asset is updated, each file
        /// in the call shares one OrderNumber, and the result is always null.
        /// </summary>
        public List<Media> SaveUploadAttachment(long documentId, IList<Media> _fileInfo)
        {
            if (_fileInfo != null)
            {
                int orderNumber = _fileInfo.FirstOrDefault()?.OrderNumber ?? 0;
                var doc = _dataHandlerFixedAsset.Find(c => c.CompanyId == _currentProfile.Company.Id 
                    && c.Id == documentId && c.IsDelete == false, g => g.Gallery);
                
                if (doc.Gallery == null)
                {
                    doc.Gallery = new Gallery();
                    _galleryHandler.Save(CreateUpdateMode.Add, doc.Gallery);

                    doc.GalleryId = doc.Gallery.Id;
                    _dataHandlerFixedAsset.Save(CreateUpdateMode.Edit, doc );
                }
                else if(orderNumber == 0)
                {
                    var ordered = _mediaHandler.FindList(c => c.GalleryId == doc.Gallery.Id
                        && c.IsDeleted == false && c.OrderNumber != null).OrderByDescending(o => o.OrderNumber).FirstOrDefault()?.OrderNumber;
                    // For example, a gallery whose highest non-deleted OrderNumber is 5 gives new
                    // attachments 6; an empty gallery gives 0.
                    orderNumber = ordered == null ? 0 : (ordered + 1) ?? 0;
                }

                foreach (var file in _fileInfo)
                {
                    file.OrderNumber = orderNumber;
                    file.IsDeleted = false;
                    file.IsDisplay = true;
                    file.GalleryId = doc.Gallery.Id;
                    file.CreatedOn = DateTime.Now;
                    file.CompanyId = _currentProfile.Company.Id;
                    file.UserId = _currentProfile.User.Id;
                }

                _mediaHandler.Save(CreateUpdateMode.Add, _fileInfo.ToArray());
            }

            return null;
        }

        /// <summary>
        /// Same upload and path rules as UploadAssetImage, but it returns every created Media,
        /// links them to the attachment gallery when documentId is positive, and otherwise leaves
        /// them unsaved.
        /// </summary>
        public List<Media> UploadAttachment(long documentId, List<HttpFile> files)
        {
            FileUploadHelper.FileUploadSettings fileSettings = new FileUploadHelper.FileUploadSettings();

            fileSettings.PathPrefix = _currentProfile.Company.Id.ToString() + "/documents/";
            fileSettings.SubPaths.Add("", new FileUploadHelper.UploadConfiguration());
            fileSettings.ThumbPath = "";

            var _fileInfo = new List<Media>();

            foreach (var fileUploaded in files)
            {
                var media = new Media();
                var fileInfo = FileUploadHelper.UploadFile(fileUploaded.Value, fileSettings, fileUploaded.Name);

                media.Url = fileInfo.FileName;
                media.Description = fileInfo.OriginalName;
                media.MediaType = (int)fileInfo.MediaType;
                media.CreatedOn = DateTime.Now;
                media.IsDeleted = false;
                media.Path = _currentProfile.MediaFolder + _currentProfile.Company.Id.ToString() + "/documents/images/" + fileInfo.FileName;
                if (fileInfo.FileName.ToLower().EndsWith(".pdf")) //for fix paht mark
                {
                    media.Path = media.Path.Replace("/images/", "/pdfs/");
                }

                _fileInfo.Add(media);
            }

            if (documentId > 0)
            {
                SaveUploadAttachment(documentId, _fileInfo);
            }

            return _fileInfo;
        }

        /// <summary>
        /// Mirrors DeleteAssetImage: a positive mediaId soft-deletes that company's Media and
        /// deletes the file under its stored Url; otherwise it deletes the file named by the
        /// caller. It always returns true.
        /// </summary>
        public Task<bool> DeleteAttachment(long mediaId, string fileName)
        {
            return Task.Run(() =>
            {
                if (mediaId > 0)
                {
                    var selectedMedia = _mediaHandler.Find(m => m.Id == mediaId && m.CompanyId == _currentProfile.Company.Id);
                    fileName = selectedMedia.Url;
                    selectedMedia.IsDeleted = true;
                    _mediaHandler.Save(CreateUpdateMode.Edit, selectedMedia);
                }
                FileUploadHelper.FileUploadSettings fileSettings = new FileUploadHelper.FileUploadSettings();

                fileSettings.PathPrefix = _currentProfile.Company.Id.ToString() + "/documents/";
                fileSettings.SubPaths.Add("", new FileUploadHelper.UploadConfiguration());
                fileSettings.ThumbPath = "";

                FileUploadHelper.DeletFile(fileSettings, fileName);
                return true;
            });
        }

        /// <summary>
        /// Mirrors DowloadAssetImage, including the switch to the expense folder when Url and
        /// Description match ignoring case, and the empty stream for an unknown or non-positive id.
        /// </summary>
        public Stream DowloadAttachment(long mediaId, out string filename)
        {
            filename = string.Empty;
            
            if (mediaId > 0)
            {
                var doc = _mediaHandler.Find(m => m.Id == mediaId && m.CompanyId == _currentProfile.Company.Id);
                if (doc != null)
                {
                    filename = doc.Description;

                    FileDownloadHelper.FileDownloadSettings fileSettings = new FileDownloadHelper.FileDownloadSettings();
                    fileSettings.CompanyName = _currentProfile.Company.NameLocal;
                    fileSettings.PathPrefix = _currentProfile.Company.Id.ToString() + "/documents/";
                    if (doc.Url.ToLower() == doc.Description.ToLower())
                    {
                        fileSettings.PathPrefix = fileSettings.PathPrefix.Replace("/documents/", "/expense/"); //for fix paht mark
                    }

                    return new System.IO.MemoryStream(FileDownloadHelper.DownloadFileToByteArray(doc.Url, fileSettings, doc.Description));
                }
            }

            return new MemoryStream();
        }
        #endregion

        #region Websocket
        /// <summary>
        /// Serializes the grid record to camel-cased JSON, Base64-encodes its UTF-8 bytes, and
        /// queues the same payload on both the FixedAsset and FixedAssetProgress tags for the
        /// current company. A null document sends nothing. Errors are logged rather than thrown, so
        /// a failed broadcast never undoes a save that already happened.
        /// </summary>
        public Task<FixedAssetResult> EnqueueMessage(FixedAssetResult document, MessageMode messageMode)
        {
            return Task.Run(async () =>
            {
                string body = "";

                // Camel-case names match what the client reads, and ignoring reference loops keeps
                // navigation properties such as galleries from making serialization fail.
                JsonSerializerSettings serializerSettings = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                };

                try
                {
                    if (document != null)
                    {
                        body = JsonConvert.SerializeObject(document, serializerSettings);
                        // Base64 gives the socket layer a plain ASCII string whatever characters
                        // the JSON contains.
                        string encodedDocument = Convert.ToBase64String(Encoding.UTF8.GetBytes(body));

                        await _webSocket.EnqueueMessageAsync(OptionKey.Company, _currentProfile.Company.Id.ToString(), MessageTag.FixedAsset, messageMode, encodedDocument);
                        await _webSocket.EnqueueMessageAsync(OptionKey.Company, _currentProfile.Company.Id.ToString(), MessageTag.FixedAssetProgress, messageMode, encodedDocument);
                    }
                }
                catch (Exception e)
                {
                    // Callers usually do not await this task, so logging here is the only trace
                    // that a broadcast failed.
                    Logger.Write("Document created/updated but can't refresh on ui.");
                    Logger.Write(e);
                }

                return document != null ? document : null;
            });
        }
        #endregion

    }
}
