/*
 * Keeps supplier-invoice records that point at a purchase or expense document, and keeps that
 * document's supplier-invoice status in step with them. Create, edit, delete and status changes
 * load the referenced document, change its status, save it and queue an update message for it.
 * FindResultByAsync builds the tax-document list and attaches each row's invoices. EnqueueMessage
 * reuses FindResultByAsync to push one row to the company's web-socket channels. CreateUpdateAsync
 * prepares media through _handleAttachment before saving. UploadAttachment stores files and, for
 * an existing invoice, hands the new media to SaveUploadAttachment.
 */
using Core.Interface;
using Core.Util;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.GeneralLedger.Interfaces;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Models;
using Dallanix.WebSocket;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using MongoDB.Bson;
using Nancy;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PagedList;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static Core.Util.FileDownloadHelper;
using static Core.Util.FileUploadHelper;

namespace Dallanix.Logic.Logics
{
    /// <summary>
    /// Every lookup in this class is limited to _currentProfile.Company.Id, and most also skip rows
    /// flagged IsDelete, so a caller can only see or change its own company's records.
    /// </summary>
    public class SupplierInvoiceLogic: ISupplierInvoiceLogic
    {
        ICurrentProfile _currentProfile;
        IDataHandler<Data.SupplierInvoice> _dataHandler;
        IDataHandler<Media> _mediaHandler;
        IDataHandler<Gallery> _galleryHandler;
        IDataHandler<Data.Models.PurchaseTaxDocumentView> _dataHandlerPurchaseTax;
        IDataHandler<Purchase> _dataHandlerPurchase;
        IDataHandler<ExpenseList> _dataHandlerExpenseList;
        /// <summary>
        /// Rule services notified by ChangeStatusAsync when a referenced purchase or expense moves
        /// to SupplierInvoiceStatus.Conflict.
        /// </summary>
        IExternalRuleComplierService<Purchase, MongoDocument> _purchaseSupplierInvoiceRule;
        IExternalRuleComplierService<ExpenseList, MongoDocument> _expenseSupplierInvoiceRule;
        /// <summary>
        /// Fetches the stored Mongo JSON for a purchase or expense by the ObjectId parsed from its
        /// DocumentId; the same handler serves both document types.
        /// </summary>
        IMongoDataHandler<MongoDocument, IMongoDBContext> _mongoHandler;
        /// <summary>
        /// Queues an update message for a referenced document after its status is saved here.
        /// </summary>
        IDocumentLogic<IDocumentModel<Purchase, MongoDocument>> _documentLogicPurchase;
        IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>> _documentLogicExpense;
        /// <summary>
        /// Reset rules notified by ChangeStatusAsync only when a document goes from Conflict back
        /// to Waiting.
        /// </summary>
        IExpenseSupplierInvoiceResetNoRefundRule _expenseSupplierInvoiceResetNoRefundRule;
        IPurchaseSupplierInvoiceResetNoRefundRule _purchaseSupplierInvoiceResetNoRefundRule;

        /// <summary>
        /// Used by EnqueueMessage, which pushes every payload to both the purchase and the expense
        /// supplier-invoice channels.
        /// </summary>
        protected IWebSocket _webSocket;
        /// <summary>
        /// Only stores the injected services; the mongoHandlerPurchase argument becomes
        /// _mongoHandler and is used for expenses as well as purchases.
        /// </summary>
        public SupplierInvoiceLogic(ICurrentProfile currentProfile, 
            IDataHandler<Data.SupplierInvoice> dataHandler, 
            IDataHandler<Media> mediaHandler, 
            IDataHandler<Gallery> galleryHandler, 
            IDataHandler<Data.Models.PurchaseTaxDocumentView> dataHandlerPurchaseTax, 
            IWebSocket webSocket, 
            IDataHandler<Purchase> dataHandlerPurchase, 
            IDataHandler<ExpenseList> dataHandlerExpenseList, 
            IExternalRuleComplierService<Purchase, MongoDocument> purchaseSupplierInvoiceRule, 
            IExternalRuleComplierService<ExpenseList, MongoDocument> expenseSupplierInvoiceRule, 
            IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandlerPurchase, 
            IDocumentLogic<IDocumentModel<Purchase, MongoDocument>> documentLogicPurchase, 
            IDocumentLogic<IDocumentModel<ExpenseList, MongoDocument>> documentLogicExpense,
            IExpenseSupplierInvoiceResetNoRefundRule expenseSupplierInvoiceResetNoRefundRule,
            IPurchaseSupplierInvoiceResetNoRefundRule purchaseSupplierInvoiceResetNoRefundRule)
        {
            _dataHandler = dataHandler;
            _currentProfile = currentProfile;
            _mediaHandler = mediaHandler;
            _galleryHandler = galleryHandler;
            _dataHandlerPurchaseTax = dataHandlerPurchaseTax;
            _webSocket = webSocket;
            _dataHandlerPurchase = dataHandlerPurchase;
            _dataHandlerExpenseList = dataHandlerExpenseList;
            _purchaseSupplierInvoiceRule = purchaseSupplierInvoiceRule;
            _expenseSupplierInvoiceRule = expenseSupplierInvoiceRule;
            _mongoHandler = mongoHandlerPurchase;
            _documentLogicPurchase = documentLogicPurchase;
            _documentLogicExpense = documentLogicExpense;
            _expenseSupplierInvoiceResetNoRefundRule = expenseSupplierInvoiceResetNoRefundRule;
            _purchaseSupplierInvoiceResetNoRefundRule = purchaseSupplierInvoiceResetNoRefundRule;
        }

        /// <summary>
        /// On Create the invoice is stamped, saved, and its referenced document is set to Match. On
        /// Edit only the contact and document fields are copied onto the stored row, and the
        /// referenced document is read for its totals without being changed. The returned result
        /// always has Status Match, whatever the mode.
        /// </summary>
        public Task<SupplierInvoiceResult> CreateUpdateAsync(CreateUpdateMode mode, Data.SupplierInvoice model)
        {
            return Task.Run(async () =>
            {
                // Runs first so new media already carry company, user and order numbers when the
                // invoice and its gallery are saved; it only changes media in Create or
                // AddAttachment mode.
                model = _handleAttachment(mode, model);
                // Total and VAT stay 0 when the save returns 0 or the referenced document is not
                // found, and the result is still returned with those zeros.
                decimal total = 0;
                decimal vatValue = 0;
                var result = 0;
                if (mode == CreateUpdateMode.Create)
                {
                    model.CompanyId = _currentProfile.Company.Id;
                    model.CreatedBy = _currentProfile.User.Id;
                    model.ModifiedBy = _currentProfile.User.Id;
                    model.CreatedOn = DateTime.Now;
                    model.ModifiedOn = DateTime.Now;

                    // Save's return value is used as a success count; the follow-up work below
                    // only runs when it is above 0.
                    result = _dataHandler.Save(mode, model);
                    // Only Purchase and Expense references are handled; an invoice saved with any
                    // other ReferenceDocumentType changes no other document.
                    if (result > 0 && model.ReferenceDocumentType == DocumentTypes.Purchase)
                    {
                        var document = _dataHandlerPurchase.Find(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.Id == model.ReferenceDocumentId);
                        if (document != null)
                        {
                            document.SupplierInvoiceStatus = SupplierInvoiceStatus.Match;
                            // Only an Approved purchase moves to PartiallyPaid; any other status
                            // is left as it is, while the supplier-invoice status becomes Match in
                            // every case.
                            if (document.Status == PurchaseStatus.Approved)
                            {
                                document.Status = PurchaseStatus.PartiallyPaid;
                            }

                            total = document.VatableAmount;
                            // Inline-VAT documents report InlineVatValue; the rest report
                            // VATValue.Value. FindResultByAsync makes the same choice, so both
                            // results show the same figure.
                            vatValue = document.IsInlineVat ? document.InlineVatValue : document.VATValue.Value;

                            // The purchase is saved before its update message is queued.
                            _dataHandlerPurchase.Save(CreateUpdateMode.Edit, document);
                            _documentLogicPurchase.EnqueueMessage(document, MessageMode.Update, DocumentTypes.Purchase);
                        }
                    }
                    else if (result > 0 && model.ReferenceDocumentType == DocumentTypes.Expense)
                    {
                        var document = _dataHandlerExpenseList.Find(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.Id == model.ReferenceDocumentId);
                        if (document != null)
                        {
                            document.SupplierInvoiceStatus = SupplierInvoiceStatus.Match;
                            // Same rule as for purchases: only Approved moves to PartiallyPaid.
                            if (document.Status == ExpenseStatus.Approved)
                            {
                                document.Status = ExpenseStatus.PartiallyPaid;
                            }

                            total = document.VatableAmount;
                            vatValue = document.IsInlineVat ? document.InlineVatValue : document.VATValue.Value;

                            _dataHandlerExpenseList.Save(CreateUpdateMode.Edit, document);
                            _documentLogicExpense.EnqueueMessage(document, MessageMode.Update, DocumentTypes.Expense);
                        }
                    }
                }
                else
                {
                    // The edit reloads the stored invoice by model.Id within the company; if none
                    // matches, _model is null and the next line throws NullReferenceException.
                    var _model = _dataHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.Id == model.Id);
                    // Only these fields are taken from the request; the reference document,
                    // gallery and company stay as stored.
                    _model.ModifiedOn = DateTime.Now;
                    _model.ModifiedBy = _currentProfile.User.Id;
                    _model.ContactName = model.ContactName;
                    _model.ContactBranch = model.ContactBranch;
                    _model.ContactTaxId = model.ContactTaxId;
                    _model.DocumentDate = model.DocumentDate;
                    _model.DocumentSerial = model.DocumentSerial;

                    result = _dataHandler.Save(mode, _model);

                    // On edit the reference comes from the stored row, not from the request, so a
                    // changed ReferenceDocumentId in the request has no effect.
                    if (result > 0 && _model.ReferenceDocumentType == DocumentTypes.Purchase)
                    {
                        var document = _dataHandlerPurchase.Find(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.Id == _model.ReferenceDocumentId);
                        if (document != null)
                        {
                            total = document.VatableAmount;
                            vatValue = document.IsInlineVat ? document.InlineVatValue : document.VATValue.Value;
                        }
                    }
                    else if (result > 0 && _model.ReferenceDocumentType == DocumentTypes.Expense)
                    {
                        var document = _dataHandlerExpenseList.Find(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.Id == _model.ReferenceDocumentId);
                        if (document != null)
                        {
                            total = document.VatableAmount;
                            vatValue = document.IsInlineVat ? document.InlineVatValue : document.VATValue.Value;
                        }
                    }
                }

                // Media are built from the request's Gallery, not the stored one, so on edit the
                // list only holds what the caller sent.
                var media = new List<Media>();
                if (result > 0 && model.Gallery != null)
                {
                    model.Gallery.Media.ToList().ForEach(d =>
                    {
                        // Path example: MediaFolder + "12/documents/images/Scan.PDF"; Url and
                        // Description match ignoring case, so "/documents/" becomes "/expense/",
                        // then the .pdf ending turns "/images/" into "/pdfs/", giving MediaFolder
                        // + "12/expense/pdfs/Scan.PDF".
                        string imgUrl = _currentProfile.MediaFolder + _currentProfile.Company.Id.ToString() + "/documents/images/" + d.Url;
                        if (d.Url.ToLower() == d.Description.ToLower())
                        {
                            imgUrl = imgUrl.Replace("/documents/", "/expense/");
                        }
                        if (d.Url.ToLower().EndsWith(".pdf"))
                        {
                            imgUrl = imgUrl.Replace("/images/", "/pdfs/");
                        }
                        d.Path = imgUrl;
                    });
                    // Deleted media are dropped and the rest are sorted by OrderNumber then Id.
                    // The Select nulls the Gallery back-reference on each media object, which also
                    // changes the objects inside model.Gallery.
                    media = model.Gallery.Media.Where(m => !m.IsDeleted).OrderBy(o => o.OrderNumber).ThenBy(o => o.Id).Select(m => { m.Gallery = null; return m; }).ToList();
                }

                // Id, dates and contact fields come from the request model. On edit these may
                // differ from the stored row, and CreatedOn may be the request's value.
                var documentInfoResult = new SupplierInvoiceResult
                {
                    Id = model.Id,
                    CompanyId = model.CompanyId,
                    Status = SupplierInvoiceStatus.Match,
                    ContactName = model.ContactName,
                    ContactBranch = model.ContactBranch,
                    ContactTaxId = model.ContactTaxId,
                    CreatedOn = model.CreatedOn,
                    ModifiedOn = model.ModifiedOn,
                    DocumentDate = model.DocumentDate,
                    DocumentSerial = model.DocumentSerial,
                    GalleryId = model.GalleryId,
                    ReferenceDocumentId = model.ReferenceDocumentId,
                    ReferenceDocumentType = model.ReferenceDocumentType,
                    Media = media,
                    Total = total,
                    VatValue = vatValue,
                };

                return documentInfoResult;
            });
        }

        /// <summary>
        /// Starts from the company's non-deleted tax-document rows and applies the caller's
        /// filters. It returns one page when both CurrentPage and PageSize are set, and every row
        /// otherwise. The page's supplier invoices are loaded in one query with Gallery and Media
        /// included, then matched to their rows in memory.
        /// </summary>
        public Task<PurchaseTaxListResult> FindResultByAsync(DocumentQuery _searchQuery)
        {
            return Task.Run(() =>
            {
                var query = _dataHandlerPurchaseTax.GetQuery(doc => !doc.IsDelete && doc.CompanyId == _currentProfile.Company.Id);

                query = _searchQuery.Filter(query);

                // ToPagedList from PagedList counts pages from 1, so CurrentPage 1 with PageSize
                // 20 returns rows 1 to 20.
                var dataList = _searchQuery.CurrentPage.HasValue && _searchQuery.PageSize.HasValue
                                ? query.ToPagedList(_searchQuery.CurrentPage.Value, _searchQuery.PageSize.Value).ToList()
                                : query.ToList();

                // Ids are split by document type so that a purchase and an expense sharing the
                // same numeric Id are never matched to each other's invoices.
                var purchaseIds = dataList.Where(s => s.GetDocumentType() == DocumentTypes.Purchase).Select(s => s.Id).ToList();
                var expenseIds = dataList.Where(s => s.GetDocumentType() == DocumentTypes.Expense).Select(s => s.Id).ToList();
                var supplierInvoiceModels = _dataHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id
                                                                        && !c.IsDelete
                                                                        && ((c.ReferenceDocumentType == DocumentTypes.Purchase && purchaseIds.Contains(c.ReferenceDocumentId))
                                                                        || (c.ReferenceDocumentType == DocumentTypes.Expense && expenseIds.Contains(c.ReferenceDocumentId))),
                                                                        g => g.Gallery, g => g.Gallery.Media).ToList();

                var result = dataList.Select(doc =>
                              {
                                  // Matching needs both type and id to be equal; a row with no
                                  // invoices gets an empty list.
                                  var supplierInvoices = supplierInvoiceModels.Where(c => c.ReferenceDocumentType == doc.GetDocumentType() && c.ReferenceDocumentId == doc.Id)
                                                                                        .ToList();

                                  var vatValue = !doc.IsInlineVat
                                                      ? doc.VATValue.Value
                                                      : doc.InlineVatValue;
                                  var value = doc.VatableAmount;

                                  return new PurchaseTaxResult
                                  {
                                      RecordId = doc.Id,
                                      DocumentSerial = doc.DocumentSerial,
                                      PublishedOn = doc.PublishedOn,
                                      ContactBranch = string.Join(" ", doc.Branch, doc.BranchCode),
                                      ContactName = doc.NameLocal,
                                      ContactTaxId = doc.CompanyTaxid,
                                      Name = doc.Name,
                                      VatValue = vatValue,
                                      Value = value,
                                      DocumentType = doc.GetDocumentType(),
                                      Status = doc.Status,
                                      StatusString = ((SupplierInvoiceStatus)doc.Status).ToCamelize(),
                                      SupplierInvoices = supplierInvoices.ToGridRecord(doc.Id, doc.GetDocumentType(), (SupplierInvoiceStatus)doc.Status, value, vatValue, this._currentProfile)
                                  };
                              }).ToList();

                // Total and TotalValue are counted over the whole filtered query, not just the
                // page, at the cost of two more database queries. The decimal? cast makes an empty
                // result sum to null, which GetValueOrDefault turns into 0.
                return new PurchaseTaxListResult
                {
                    CurrentPage = _searchQuery.CurrentPage.HasValue ? _searchQuery.CurrentPage.Value : 1,
                    List = result,
                    Total = query.Count()
                    , TotalValue = query.Sum(doc => (decimal?)(doc.IsInlineVat ? doc.InlineVatValue : doc.VATValue.Value)).GetValueOrDefault()
                };
            });
        }

        /// <summary>
        /// Flags the invoice as deleted and puts its referenced document back to Waiting. It
        /// returns false when no live invoice matches. The referenced document is saved before the
        /// invoice, so a failed invoice save still leaves the reference at Waiting.
        /// </summary>
        public Task<bool> DeleteAsync(long documentId)
        {
            return Task.Run(() =>
            {
                var doc = _dataHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.Id == documentId && !c.IsDelete, g => g.Gallery);
                if (doc != null)
                {
                    if (doc.ReferenceDocumentType == DocumentTypes.Purchase)
                    {
                        var purchaseDoc = _dataHandlerPurchase.Find(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.Id == doc.ReferenceDocumentId);
                        if (purchaseDoc != null)
                        {
                            // A document that already belongs to a batch tax filing blocks the
                            // delete; the exception is thrown before anything has been saved.
                            if (purchaseDoc.BatchTaxFilingId != null)
                            {
                                throw new FlowAdvanceException(ExceptionCode.DocumentBatchFilingCreated, MessageTypes.Error, ExceptionCode.DocumentBatchFilingCreated.ToString());
                            }

                            purchaseDoc.SupplierInvoiceStatus = SupplierInvoiceStatus.Waiting;
                            _dataHandlerPurchase.Save(CreateUpdateMode.Edit, purchaseDoc);
                            _documentLogicPurchase.EnqueueMessage(purchaseDoc, MessageMode.Update, DocumentTypes.Purchase);
                        }
                    }
                    else if (doc.ReferenceDocumentType == DocumentTypes.Expense)
                    {
                        var expenseListDoc = _dataHandlerExpenseList.Find(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.Id == doc.ReferenceDocumentId);
                        if (expenseListDoc != null)
                        {
                            if (expenseListDoc.BatchTaxFilingId != null)
                            {
                                throw new FlowAdvanceException(ExceptionCode.DocumentBatchFilingCreated, MessageTypes.Error, ExceptionCode.DocumentBatchFilingCreated.ToString());
                            }

                            expenseListDoc.SupplierInvoiceStatus = SupplierInvoiceStatus.Waiting;
                            _dataHandlerExpenseList.Save(CreateUpdateMode.Edit, expenseListDoc);
                            _documentLogicExpense.EnqueueMessage(expenseListDoc, MessageMode.Update, DocumentTypes.Expense);
                        }
                    }

                    // The row is only flagged, not removed; the flag is saved in the return
                    // statement below.
                    doc.IsDelete = true;
                }

                // The && stops early, so Save only runs when the invoice was found.
                return doc != null && _dataHandler.Save(CreateUpdateMode.Edit, doc) > 0;
            });
        }

        /// <summary>
        /// Reloads the invoice's list row through FindResultByAsync and sends it as camel-case
        /// JSON, Base64 encoded, to both supplier-invoice channels of the current company. Any
        /// exception inside the try is logged and swallowed, so the caller only sees the returned
        /// row, or null.
        /// </summary>
        public Task<PurchaseTaxResult> EnqueueMessage(SupplierInvoiceResult document, MessageMode messageMode)
        {
            return Task.Run(async () =>
            {
                string json = null;
                var message = "";
                PurchaseTaxListResult documentList = null;
                // Camel-case names match what the client channels receive; ignoring reference
                // loops stops serialization from failing on media that point back to their
                // gallery.
                var _jsonSerializerSettings = new JsonSerializerSettings()
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                };

                try
                {
                    // With a null document or an Id of 0 or less, documentList stays null and no
                    // message is sent.
                    if (document != null && document.Id > 0)
                    {
                        var _documentQuery = new DocumentQuery
                        {
                            Filter = new List<FilterOptions>
                            {
                                new FilterOptions()
                                {
                                    ColumnName = "Id",
                                    ColumnValue = document.Id.ToString(),
                                    ColumnPredicateOperator = PredicateOperator.Equal
                                },
                                new FilterOptions()
                                {
                                    ColumnName = "DocumentType",
                                    ColumnValue = DocumentTypes.SupplierInvoice.ToString(),
                                    ColumnPredicateOperator = PredicateOperator.Equal
                                                                }
                            }
                        };

                        documentList = await FindResultByAsync(_documentQuery);
                    }
                    // If the lookup finds no row, only the id is sent, so the client still
                    // receives a message for this id.
                    if (documentList != null && documentList.List != null)
                    {
                        var data = documentList.List.FirstOrDefault();
                        if (data != null)
                        {
                            json = JsonConvert.SerializeObject(data, _jsonSerializerSettings);
                            message = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                            var currentComId = _currentProfile.Company.Id;
                            await _webSocket.EnqueueMessageAsync(OptionKey.Company, currentComId.ToString(), MessageTag.SupplierInvoicePurchaseChannel, messageMode, message);
                            await _webSocket.EnqueueMessageAsync(OptionKey.Company, currentComId.ToString(), MessageTag.SupplierInvoiceExpenseChannel, messageMode, message);
                        }
                        else
                        {
                            // Payload example: Id 42 serializes to the JSON "42", whose UTF-8
                            // bytes encode in Base64 to "NDI=".
                            json = JsonConvert.SerializeObject(document.Id, _jsonSerializerSettings);
                            message = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                            var currentComId = _currentProfile.Company.Id;
                            await _webSocket.EnqueueMessageAsync(OptionKey.Company, currentComId.ToString(), MessageTag.SupplierInvoicePurchaseChannel, messageMode, message);
                            await _webSocket.EnqueueMessageAsync(OptionKey.Company, currentComId.ToString(), MessageTag.SupplierInvoiceExpenseChannel, messageMode, message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write("Document created/updated but can't refresh on ui.");
                    Logger.Write(ex);
                }

                // Returns the same row that was sent, or null when nothing was looked up or the
                // list was empty.
                return documentList == null || documentList.List.Count() <= 0 ? null : documentList.List.First();
            });
        }

        /// <summary>
        /// Sets the referenced purchase or expense's supplier-invoice status and saves it. A move
        /// to Conflict notifies the supplier-invoice rule; a move from Conflict to Waiting notifies
        /// the reset rule with the old status. It returns true only when the save wrote something;
        /// an unknown type or a missing document gives false.
        /// </summary>
        public Task<bool> ChangeStatusAsync(long refDocumentId, DocumentTypes documentType, SupplierInvoiceStatus newStatus)
        {
            return Task.Run(() => 
            {
                var result = 0;

                if (documentType == DocumentTypes.Purchase)
                {
                    var document = _dataHandlerPurchase.Find(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.Id == refDocumentId);
                    if (document != null)
                    {
                        // Read before the status is overwritten so the Conflict-to-Waiting check
                        // below can see it; a null status becomes the enum's default value.
                        var oldStatus = document.SupplierInvoiceStatus.GetValueOrDefault();

                        document.SupplierInvoiceStatus = newStatus;
                        result = _dataHandlerPurchase.Save(CreateUpdateMode.Edit, document);

                        if (newStatus == SupplierInvoiceStatus.Conflict)
                        {
                            // new ObjectId needs DocumentId to be a 24-digit hex string, otherwise
                            // it throws before the rule is notified.
                            var mongoDoc = _mongoHandler.FindDocument(new ObjectId(document.DocumentId));
                            // The same entity is passed as both Current and Document, and the same
                            // Mongo document as both JSON fields.
                            var documentModel = new DocumentModel<Purchase, MongoDocument>()
                            {
                                Current = document,
                                CurrentJson = mongoDoc,
                                Document = document,
                                JsonDocument = mongoDoc
                            };

                            _purchaseSupplierInvoiceRule.Notify(documentModel, CreateUpdateMode.Create, DocumentTypes.Purchase);
                        }
                        else if (newStatus == SupplierInvoiceStatus.Waiting && oldStatus == SupplierInvoiceStatus.Conflict)
                        {
                            var mongoDoc = _mongoHandler.FindDocument(new ObjectId(document.DocumentId));
                            var documentModel = new DocumentModel<Purchase, MongoDocument>()
                            {
                                Current = document,
                                CurrentJson = mongoDoc,
                                Document = document,
                                JsonDocument = mongoDoc
                            };

                            // The old status is passed as an int, so the reset rule can tell which
                            // status the document left.
                            _purchaseSupplierInvoiceResetNoRefundRule.Notify(documentModel, CreateUpdateMode.Edit, DocumentTypes.Purchase, (int)oldStatus);
                        }
                    }
                }
                else if (documentType == DocumentTypes.Expense)
                {
                    var document = _dataHandlerExpenseList.Find(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && c.Id == refDocumentId);
                    if (document != null)
                    {
                        // Same capture as for purchases, read before the new status is written.
                        var oldStatus = document.SupplierInvoiceStatus.GetValueOrDefault();

                        document.SupplierInvoiceStatus = newStatus;
                        result = _dataHandlerExpenseList.Save(CreateUpdateMode.Edit, document);

                        if (newStatus == SupplierInvoiceStatus.Conflict)
                        {
                            var mongoDoc = _mongoHandler.FindDocument(new ObjectId(document.DocumentId));
                            var documentModel = new DocumentModel<ExpenseList, MongoDocument>()
                            {
                                Current = document,
                                CurrentJson = mongoDoc,
                                Document = document,
                                JsonDocument = mongoDoc
                            };
                            _expenseSupplierInvoiceRule.Notify(documentModel, CreateUpdateMode.Create, DocumentTypes.Expense);
                        }
                        else if (newStatus == SupplierInvoiceStatus.Waiting && oldStatus == SupplierInvoiceStatus.Conflict)
                        {
                            var mongoDoc = _mongoHandler.FindDocument(new ObjectId(document.DocumentId));
                            var documentModel = new DocumentModel<ExpenseList, MongoDocument>()
                            {
                                Current = document,
                                CurrentJson = mongoDoc,
                                Document = document,
                                JsonDocument = mongoDoc
                            };

                            _expenseSupplierInvoiceResetNoRefundRule.Notify(documentModel, CreateUpdateMode.Create, DocumentTypes.Expense, (int)oldStatus);
                        }
                    }
                }

                return result > 0;
            });
        }

        /// <summary>
        /// Only in Create or AddAttachment mode, and only when both Gallery and Media are present,
        /// each media item is stamped with company, user and time, set visible and not deleted. The
        /// items are numbered 1, 2, 3 in list order. In other modes the document is returned
        /// unchanged; it is always the same instance that was passed in.
        /// </summary>
        protected Data.SupplierInvoice _handleAttachment(CreateUpdateMode mode, Data.SupplierInvoice document)
        {
            if (document.Gallery != null)
            {
                //Add images
                if (mode == CreateUpdateMode.Create || mode == CreateUpdateMode.AddAttachment)
                {
                    if (document.Gallery.Media != null)
                    {
                        int i = 0;

                        // ToList only supplies ForEach; the Media objects themselves are changed
                        // in place.
                        document.Gallery.Media.ToList().ForEach(m =>
                        {
                            m.CompanyId = _currentProfile.Company.Id;
                            m.CreatedOn = DateTime.Now;
                            m.IsDeleted = false;
                            m.UserId = _currentProfile.User.Id;
                            m.OrderNumber = ++i;
                            m.IsDisplay = true;
                        });
                    }
                }
            }

            return document;
        }

        /// <summary>
        /// Adds the given media to the invoice's gallery, creating and linking a gallery first if
        /// there is none. It always returns null, and a null list does nothing.
        /// </summary>
        public IList<Media> SaveUploadAttachment(long documentId, IList<Media> _fileInfo)
        {
            if (_fileInfo != null)
            {

                // If no live invoice matches, doc is null and reading doc.Gallery throws
                // NullReferenceException.
                var doc = _dataHandler.Find(c => c.CompanyId == _currentProfile.Company.Id && c.Id == documentId && !c.IsDelete, g => g.Gallery);
                // The first item's OrderNumber is used as the starting value; an empty list or a
                // null number gives 0.
                var currentOrderNumber = _fileInfo.FirstOrDefault()?.OrderNumber ?? 0;

                if (doc.Gallery == null)
                {
                    doc.Gallery = new Gallery();
                    // The gallery is saved first so its Id can be copied to GalleryId and the
                    // invoice saved with the link.
                    _galleryHandler.Save(CreateUpdateMode.Create, doc.Gallery);
                    doc.GalleryId = doc.Gallery.Id;
                    _dataHandler.Save(CreateUpdateMode.Edit, doc);
                }
                else
                {

                    if (currentOrderNumber == 0)
                    {
                        // Continues after the highest order number in use: existing 1, 2 and 5
                        // give 6. With no numbered media the expression is null + 1, which is
                        // null, so ?? turns it into 0.
                        currentOrderNumber = _mediaHandler.FindList(c => c.GalleryId == doc.Gallery.Id && !c.IsDeleted && c.OrderNumber != null)
            .OrderByDescending(o => o.OrderNumber).FirstOrDefault()?.OrderNumber + 1 ?? 0;
                    }
                }
                foreach (var m in _fileInfo)
                {
                    // Every file in this batch gets the same order number, so the later sort by Id
                    // decides their order among themselves.
                    m.OrderNumber = currentOrderNumber;
                    m.IsDeleted = false;
                    m.IsDisplay = true;
                    m.GalleryId = doc.Gallery.Id;
                    m.CreatedOn = DateTime.Now;
                    m.CompanyId = _currentProfile.Company.Id;
                    m.UserId = _currentProfile.User.Id;
                }
                // All media in the batch are saved in one call.
                _mediaHandler.Save(CreateUpdateMode.Create, _fileInfo.ToArray());
            }

            return null;
        }

        /// <summary>
        /// UploadAttachment runs at once on the calling thread; the task is already complete when
        /// it is returned.
        /// </summary>
        public Task<IList<Media>> UploadAttachmentAsync(long documentId, List<HttpFile> files)
        {
            return Task.FromResult(UploadAttachment(documentId, files));
        }

        /// <summary>
        /// Uploads each file under "&lt;companyId&gt;/documents/", with "media-test/" put in front
        /// when Environment is exactly "Development" or "stage". It builds a Media entry per file.
        /// The entries are only saved against an invoice when documentId is above 0; otherwise they
        /// are returned unsaved.
        /// </summary>
        public virtual IList<Media> UploadAttachment(long documentId, List<HttpFile> files)
        {
            var fileSettings = new FileUploadSettings();
            fileSettings.PathPrefix = _currentProfile.Company.Id + "/documents/";

            if (ConfigurationManager.GetAppSetting("Environment").ToString() == "Development" ||
                ConfigurationManager.GetAppSetting("Environment").ToString() == "stage")
            {
                fileSettings.PathPrefix = "media-test/" + fileSettings.PathPrefix;
            }
            fileSettings.SubPaths.Add("", new UploadConfiguration());

            // subpath had to be add for generic function but empty string mean no subpath, all date will be stored in prefix path
            fileSettings.ThumbPath = "";

            var mediaList = new List<Media>();
            Media media;

            foreach (var file in files)
            {
                media = new Media();
                var uploadRes = UploadFile(file.Value, fileSettings, file.Name);
                // FileName is the stored name and OriginalName the uploaded one; later checks that
                // compare Url with Description, ignoring case, rely on these two fields.
                media.Url = uploadRes.FileName;
                media.Description = uploadRes.OriginalName;
                media.MediaType = (int)uploadRes.MediaType;
                media.CreatedOn = DateTime.Now;
                media.IsDeleted = false;
                // Unlike the path in CreateUpdateAsync, this path never swaps "/documents/" for
                // "/expense/"; only a .pdf name moves it from images to pdfs.
                media.Path = _currentProfile.MediaFolder + _currentProfile.Company.Id + "/documents/images/" + uploadRes.FileName;
                if (uploadRes.FileName.ToLower().EndsWith(".pdf"))
                {
                    media.Path = media.Path.Replace("/images/", "/pdfs/");
                }
                mediaList.Add(media);
            }

            if (documentId > 0)
            {
                SaveUploadAttachment(documentId, mediaList);
            }

            return mediaList;
        }

        /// <summary>
        /// Flags the media row as deleted only when mediaId is above 0. It then deletes the stored
        /// file by name in every case and always returns true.
        /// </summary>
        public virtual bool DeleteAttachment(long mediaId, string fileName)
        {
            if (mediaId > 0)
            {
                // A mediaId that matches nothing in the company leaves media1 null, and the next
                // line throws NullReferenceException.
                var media1 = _mediaHandler.Find(m => m.Id == mediaId && m.CompanyId == _currentProfile.Company.Id);
                media1.IsDeleted = true;
                _mediaHandler.Save(CreateUpdateMode.Edit, media1);
            }

            // The prefix here has no "media-test/" part and no expense swap; the file is found by
            // fileName under "<companyId>/documents/".
            DeletFile(new FileUploadSettings()
            {
                PathPrefix = _currentProfile.Company.Id + "/documents/", SubPaths = { { "", new UploadConfiguration() } },
                ThumbPath = "",
            }, fileName);

            return true;
        }

        /// <summary>
        /// Returns the stored file for a media row of the current company and sets filename to its
        /// Description. An id of 0 or less, or an unknown id, gives an empty stream and an empty
        /// filename.
        /// </summary>
        public Stream DowloadAttachment(long mediaId, out string filename)
        {
            filename = string.Empty;
            if (mediaId > 0)
            {
                var download = _mediaHandler.Find(m => m.Id == mediaId && m.CompanyId == _currentProfile.Company.Id);
                if (download != null)
                {
                    filename = download.Description;
                    byte[] buffer = null;
                    var fileDownloadSettings = new FileDownloadSettings();
                    fileDownloadSettings.CompanyName = this._currentProfile.Company.NameLocal;
                    fileDownloadSettings.PathPrefix = _currentProfile.Company.Id + "/documents/";
                    // Same case-insensitive Url-equals-Description test as in CreateUpdateAsync,
                    // which switches the prefix from "/documents/" to "/expense/".
                    if (download.Url.ToLower() == download.Description.ToLower())
                    {
                        fileDownloadSettings.PathPrefix = fileDownloadSettings.PathPrefix.Replace("/documents/", "/expense/");
                    }
                    // The "media-test/" prefix is added after the expense swap, so a matching file
                    // in stage reads from "media-test/12/expense/".
                    if (ConfigurationManager.GetAppSetting("Environment").ToString() == "Development" ||
                    ConfigurationManager.GetAppSetting("Environment").ToString() == "stage")
                    {
                        fileDownloadSettings.PathPrefix = "media-test/" + fileDownloadSettings.PathPrefix;
                    }

                    
                    buffer = DownloadFileToByteArray(download.Url, fileDownloadSettings, download.Description);

                    // The whole file is held in memory as one byte array before the stream is
                    // returned.
                    var stream = new MemoryStream(buffer);

                    return stream;
                }
            }
            return new MemoryStream();
        }
    }
}
