/*
 * Checks an adjustment document against the document it references before the base document logic
 * saves it. CreateUpdate runs the check first; it loads the referenced Mongo document by id,
 * compares publish dates, rewrites each item's price-adjustment and stock-return flags in place
 * and, for FAC documents, limits each item's quantity and total to the original's. Every failure
 * is collected and thrown together as one FlowAdvanceException, so base.CreateUpdate runs only
 * when the check passes.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Mongo;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Logic.Adapters;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.WebSocket;
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Interface;
using Dallanix.Logic.GeneralLedger;

namespace Dallanix.Logic
{
    public abstract class BaseInvoiceAdjustmentDocumentLogic<T, TJson> : BaseDocumentLogic<T, TJson>
        where T : class, IDocument
        where TJson : class, IMongoDocument, new()
    {
        public BaseInvoiceAdjustmentDocumentLogic(ICurrentProfile currentProfile, DocumentTypes documentType, IDocumentDataHandler<T> dataHandler,
            Dallanix.Data.Interfaces.MongoDocument.IMongoDataHandler<TJson, IMongoDBContext> mongoHandler, Interfaces.Service.IDocumentSerialService<T> documentSerialService, IDataHandler<CompanyUser> companyUserHandler, IProductService productService, IContactService contactService, IDocumentReferenceService documentReferenceService, IInventoryAdapter inventoryAdapter, GeneralLedger.IRulesComplierService<T, TJson> rulesComplierService, IProductInventoryLogic productInventoryLogic, ChartOfAccountLogic chartOfAccountLogic, IWebSocket webSocket, IDocumentESHandler<DocumentESModel> documentESModel, IRedisDashboardsService redisDashboardsService)
            : base(currentProfile, documentType, dataHandler, mongoHandler, documentSerialService, companyUserHandler, productService, contactService, documentReferenceService, inventoryAdapter, rulesComplierService, productInventoryLogic, chartOfAccountLogic, webSocket, documentESModel, redisDashboardsService)
        {

        }

        /// <summary>
        /// This shorter constructor omits the inventory, ledger, websocket and search dependencies;
        /// the check below uses only _mongoHandler and _documentType.
        /// </summary>
        public BaseInvoiceAdjustmentDocumentLogic(ICurrentProfile currentProfile, DocumentTypes documentType, IDocumentDataHandler<T> dataHandler,
            Dallanix.Data.Interfaces.MongoDocument.IMongoDataHandler<TJson, IMongoDBContext> mongoHandler, Interfaces.Service.IDocumentSerialService<T> documentSerialService, IDataHandler<CompanyUser> companyUserHandler, IProductService productService, IContactService contactService, IDocumentReferenceService documentReferenceService, IRedisDashboardsService redisDashboardsService)
            : base(currentProfile, documentType, dataHandler, mongoHandler, documentSerialService, companyUserHandler, productService, contactService, documentReferenceService, redisDashboardsService)
        {

        }

        public override bool CreateUpdate(CreateUpdateMode _mode, IDocumentModel<T, TJson> document, bool updateElasticSearch = true)
        {
            // The returned document is ignored because the check changes item flags on the same
            // instance and reports failure by throwing.
            _validateCNDNProductItems(_mode, document);
            return base.CreateUpdate(_mode, document, updateElasticSearch);
        }

        private IDocumentModel<T, TJson> _validateCNDNProductItems(CreateUpdateMode mode, IDocumentModel<T, TJson> document)
        {
            // ReferenceMongoId, PublishedOn and ProductItems are read through the MongoDocument
            // view of the current JSON.
            var mongoCurrentDoc = document.CurrentJson as MongoDocument;
            TJson referenceDoc = null;
            // With no reference id the lookup is skipped, referenceDoc stays null, and the
            // document passes with its items left unchanged.
            if (mongoCurrentDoc.ReferenceMongoId != null)
            {
                List<MongoDB.Bson.ObjectId> referenceMongoIdInfo = new List<MongoDB.Bson.ObjectId>
                    {
                        new MongoDB.Bson.ObjectId(mongoCurrentDoc.ReferenceMongoId),
                    };
                // If no document has that id, FirstOrDefault yields null and the document is
                // treated as having no reference.
                referenceDoc = _mongoHandler.FindDocuments(referenceMongoIdInfo).FirstOrDefault();
            }

            List<object> invalidData = new List<object>();
            if (referenceDoc != null)
            {
                var mongoReferenceDoc = referenceDoc as MongoDocument;
                // Only the date parts are compared, so an adjustment published later on the same
                // day as the original still passes.
                if (mongoCurrentDoc.PublishedOn.Date < mongoReferenceDoc.PublishedOn.Date)
                {
                    invalidData.Add(new GenericDataError<string>(ExceptionCode.DateMustBeMoreThanOriginalDate, null));
                }

                var productIds = mongoCurrentDoc.ProductItems.Select(s => s.Id.Value).Distinct().ToList();
                // Only original items whose product id also appears on the current document are
                // kept for matching.
                List<ProductItem> originalItems = mongoReferenceDoc.ProductItems.Where(c => productIds.Contains(c.Id.Value)).ToList();
                mongoCurrentDoc.ProductItems.ForEach(currentItem =>
                {
                    // Inventory items are marked as price adjustments that return no stock, before
                    // the document-type rule below is applied.
                    if (currentItem.Type == ProductTypes.Inventory || currentItem.Type == ProductTypes.InventoryWithoutSerial)
                    {
                        currentItem.returnStock = false;
                        currentItem.IsPriceAdjustment = true;
                    }

                    // For FAC every item ends with IsPriceAdjustment false, including inventory
                    // items set just above; for other types an item keeps true only if it already
                    // was true.
                    currentItem.IsPriceAdjustment = _documentType != DocumentTypes.FAC && currentItem.IsPriceAdjustment == true;

                    // Each FAC item is matched to the first original item with the same No and Id
                    // whose hasReference is false; items with no match skip both limit checks.
                    if (_documentType == DocumentTypes.FAC)
                    {
                        // compare with referenceJson
                        var originalItem = originalItems.Where(c => c.No == currentItem.No && c.Id == currentItem.Id && c.hasReference == false).FirstOrDefault();
                        if (originalItem != null)
                        {
                            // Both values are rounded to 8 places first, so 2.000000001 against an
                            // original 2 rounds to 2 and passes.
                            if (Math.Round(currentItem.Quantity, 8, MidpointRounding.AwayFromZero) > Math.Round(originalItem.Quantity, 8, MidpointRounding.AwayFromZero))
                            {
                                invalidData.Add(new GenericDataError<ProductItem>(ExceptionCode.QuantityMustBeLessThanTheOriginalQuantity, currentItem));
                            }

                            // A total equal to the original total is allowed; only a larger one is
                            // reported.
                            if (Math.Round(currentItem.Total, 8, MidpointRounding.AwayFromZero) > Math.Round(originalItem.Total, 8, MidpointRounding.AwayFromZero))
                            {
                                invalidData.Add(new GenericDataError<ProductItem>(ExceptionCode.InlineItemTotalMustBeLessThanOrEqualToOriginalTotal, currentItem));
                            }
                        }
                    }
                });
            }

            // Errors are gathered across the date check and all items, so every problem is
            // reported in a single exception.
            if (invalidData.Count() > 0)
            {
                throw new FlowAdvanceException(ExceptionCode.DocumentCannotBeSaved, MessageTypes.Error, ExceptionCode.DocumentCannotBeSaved.ToString(), invalidData, null);
            }

            // The same instance that came in is returned, with its item flags already updated.
            return document;
        }
    }
}
