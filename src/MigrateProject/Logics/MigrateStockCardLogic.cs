/*
 * Rebuilds stock movement records for the current company from documents that were already
 * migrated. CreateStockCards clears migrated Mongo inventory rows, runs the
 * MigrateDallaNixStockCard stored procedure, gives adjustment rows ADJ serials per year and month,
 * flags some credit-note rows to be left out of calculation, rewrites each product's Mongo
 * inventory and recreates the adjustment serial tickets. CreateProductInventory, called by
 * DebitNotePriceAdjustment and CreditNoteNoReturnStock, replaces the SQL ProductInventory rows of
 * one document type with rows built from the Mongo document items. Those rows carry a per-unit
 * price and discount, net of VAT where the document is VAT inclusive. CreditNoteItemNonRefInvoice
 * marks credit-note inventory rows whose item has no single matching item on the attached invoice.
 */
using AutoMapper;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.MigrateProject.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Dallanix.Logic.MigrateProject.Logics
{
    /// <summary>
    /// Every handler and field used here (_currentProfile, _inventoryMongoHandler, _context,
    /// _docRefHandler, _vatRate and the rest) comes from BaseMigrateLogic; this class adds only the
    /// stock-card steps.
    /// </summary>
    public class MigrateStockCardLogic : BaseMigrateLogic
    {
        /// <summary>
        /// Hands every dependency straight to the base constructor and passes null for the last two
        /// base arguments; it has no logic of its own.
        /// </summary>
        public MigrateStockCardLogic(
            ICurrentProfile currentProfile,
            IDataHandler<ChartOfAccount> coaHandler,
            IMongoDataHandler<MongoDocument, Core.Interface.IMongoDBContext> mongoHandler,
            IMongoDataHandler<TaxDocument, Core.Interface.IMongoDBContext> taxMongoHandler,
            IMongoDataHandler<MongoProductInventory, Core.Interface.IGLMongoDBContext> inventoryMongoHandler,
            IMongoDataHandler<BookOfAccount, Core.Interface.IGLMongoDBContext> bookOfAccountHandler,
            IDataHandler<ProductInventory> productInventoryHandler,
            IDataHandler<User> userHandler,
            IDataHandler<JournalEntry> journalHandler,
            IDataHandler<Receipt> receiptHandler,
            IDataHandler<Invoice> invoiceHandler,
            IDataHandler<CreditNote> creditNoteHandler,
            IDataHandler<DebitNote> debitNoteHandler,
            IDataHandler<DocumentReference> documentReferenceHandler,
            IDataHandler<DocumentSerialTicket> docSerialTicketHandler,
            IBookOfAccountService<Invoice, MongoDocument> invoiceBoaService,
            IDataHandler<SystemChartOfAccount> systemChartOfAccountHandler,
            BookOfAccountMongoHandler bookOfAccountMongoHandler,
            IDataHandler<CompanyMigrations> companyMigrationsHandler,
            IDataHandler<ProductList> productHandler,
            IDataHandler<CompanyProduct> companyProductHandler,
            SettingMongoDataHandler settingGlobalHandler) : base(
                currentProfile,
                coaHandler,
                mongoHandler,
                taxMongoHandler,
                inventoryMongoHandler,
                bookOfAccountHandler,
                productInventoryHandler,
                userHandler,
                journalHandler,
                receiptHandler,
                invoiceHandler,
                creditNoteHandler,
                debitNoteHandler,
                documentReferenceHandler,
                docSerialTicketHandler,
                invoiceBoaService,
                systemChartOfAccountHandler,
                bookOfAccountMongoHandler,
                companyMigrationsHandler,
                productHandler,
                companyProductHandler,
                settingGlobalHandler,
                null,
                null)
        {

        }

        public bool ResetStockCards()
        {
            // Only rows of the current company that carry IsMigrate are matched, so inventory rows
            // without that flag survive the reset.
            var deleteFilter = Builders<MongoProductInventory>.Filter.Eq(eq => eq.CompanyId, _currentProfile.Company.Id) &
                    Builders<MongoProductInventory>.Filter.Eq(eq => eq.IsMigrate, true);
            _inventoryMongoHandler.DeleteMany(deleteFilter);
            // The result is always true, whether or not any row was deleted.
            return true;
        }

        public void CreateProductInventory<T>(
            DocumentTypes documentType,
            int inventoryType,
            List<T> documents) where T : IDocument
        {
            // productItemStockIds
            var productStockIds = _productInventoryHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete).Select(s => s.ProductId).Distinct().ToList();
            // IDocument.DocumentId holds the Mongo id as a string, so each one is parsed into an
            // ObjectId; a string that is not a valid ObjectId makes the constructor throw.
            var documentIds = documents.Select(s => new ObjectId(s.DocumentId)).ToList();

            // A document is kept only if it belongs to the company, is in the given list and has
            // at least one product item whose id appears among the products that already have
            // stock records.
            var filter = Builders<MongoDocument>.Filter.Eq(eq => eq.CompanyId, _currentProfile.Company.Id) &
                         Builders<MongoDocument>.Filter.In(eq => eq.Id, documentIds) &
                         Builders<MongoDocument>.Filter.ElemMatch(m => m.ProductItems, productItem => productItem.Id.HasValue) &
                         Builders<MongoDocument>.Filter.ElemMatch(m => m.ProductItems, productItem => productStockIds.Contains(productItem.Id.Value));
            var docs = _mongoHandler.FindDocument(filter).ToList();

            // This selects every non-deleted, non-moving-stock row of the given document type for
            // the company, not only the rows of the documents passed in; the loop below then
            // rebuilds rows only for the documents that matched the filter.
            var filterInventory = _productInventoryHandler.FindList(c => c.DocumentType == documentType && c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && !c.MovingStock).ToList();
            _productInventoryHandler.Delete(filterInventory.ToArray());

            var invetories = new List<ProductInventory>();
            docs.ForEach(mongo =>
            {
                // Mongo documents are matched back to their SQL record through the string form of
                // the ObjectId. The SQL record supplies DocumentId and DocumentCreatedOn for the
                // new rows.
                var document = documents.Where(c => c.DocumentId == mongo.Id.ToString()).FirstOrDefault();
                // A document that uses neither inline VAT nor inline discount takes the bill-level
                // branch below. A document with inline VAT but without inline discount matches no
                // branch, so its rows keep price and discount at zero.
                var isSimmpleDoc = (!mongo.UseInlineVat && !mongo.UseInlineDiscount);
                mongo.ProductItems.ForEach(product =>
                {
                    var isVat = false;
                    // Items without an id, or whose product has no existing stock record, produce
                    // no row. The same happens below for item types other than Product and
                    // Material.
                    if (product.Id.HasValue && productStockIds.Contains(product.Id.Value))
                    {
                        if (product.OriginalDallaNixProductType == ProductTypes.Product ||
                            product.OriginalDallaNixProductType == ProductTypes.Material)
                        {
                            decimal discountVal = 0;
                            decimal priceVal = 0;
                            if (mongo.UseInlineDiscount)
                            {
                                // This pre-sets the per-unit price and discount for every
                                // inline-discount document. The branch for inline discount without
                                // inline VAT relies on priceVal from here when it removes VAT.
                                discountVal = product.DiscountPerItemValue / product.Quantity;
                                priceVal = product.PricePerUnit;
                            }

                            // The bill discount is spread across items in proportion to each
                            // item's Total, then divided by quantity. Example: totals 300 and 700
                            // with a bill discount of 100 give the first item 0.3 × 100 = 30; with
                            // quantity 3 that is 10 per unit.
                            if (isSimmpleDoc)
                            {
                                priceVal = product.PricePerUnit;
                                //ส่วนลดท้ายบิล
                                if (mongo.Discount > 0 && product.DiscountPerItemValue == 0)
                                {
                                    // หารายการที่จะกระจาย  billDiscount
                                    var sumTotal = mongo.ProductItems.Sum(s => s.Total);
                                    // The checks on product.Total and sumTotal keep a zero total
                                    // from causing a division by zero; such items keep a discount
                                    // of 0.
                                    if (product.Total > 0 && sumTotal > 0)
                                    {
                                        discountVal = ((product.Total / sumTotal) * mongo.Discount) / product.Quantity;
                                    }
                                }

                                if (mongo.IsVatInclusive)
                                {
                                    // _vatRate is treated as a percentage. With 7, a VAT-inclusive
                                    // unit price of 107 becomes 107 × 100 / 107 = 100, and the
                                    // per-unit discount is reduced the same way.
                                    priceVal = (priceVal * 100) / (100 + _vatRate);
                                    discountVal = (discountVal * 100) / (100 + _vatRate);
                                    isVat = true;
                                }
                            }
                            else if (mongo.UseInlineVat && mongo.UseInlineDiscount)
                            {
                                // This starts from the item's discount value. The switch below
                                // replaces it only when that value is positive.
                                discountVal = product.DiscountPerItemValue;
                                priceVal = product.PricePerUnit;
                                if (discountVal > 0)
                                {
                                    switch (product.ProductDiscountTypes)
                                    {
                                        case ProductDiscountTypes.Amount:
                                            // This reduces to PricePerUnit × DiscountPerItem / 100
                                            // per unit. Example: a price of 200 with
                                            // DiscountPerItem 10 gives 20.
                                            discountVal = ((product.PricePerUnit * product.Quantity) * product.DiscountPerItem / 100 / product.Quantity);
                                            break;
                                        case ProductDiscountTypes.Percent:
                                            // Here the stored discount value for the whole line is
                                            // divided by the quantity to get a per-unit figure.
                                            discountVal = product.DiscountPerItemValue / product.Quantity;
                                            break;
                                    }
                                }

                                // VAT is removed only when the document is VAT inclusive and the
                                // item itself has a positive VatRate. The divisor still uses the
                                // company-wide _vatRate, not product.VatRate.
                                if (mongo.IsVatInclusive && product.VatRate > 0)
                                {
                                    priceVal = (priceVal * 100) / (100 + _vatRate);
                                    discountVal = (discountVal * 100) / (100 + _vatRate);
                                    isVat = true;
                                }
                            }
                            else if (!mongo.UseInlineVat && mongo.UseInlineDiscount)
                            {
                                // In this branch the price is netted with _vatRate, while the
                                // discount formulas below use a fixed factor of 100/107.
                                if (mongo.IsVatInclusive)
                                {
                                    // /7% => *100/107
                                    priceVal = (priceVal * 100) / (100 + _vatRate);
                                    isVat = true;
                                    switch (product.ProductDiscountTypes)
                                    {
                                        case ProductDiscountTypes.Amount:
                                            discountVal = ((product.PricePerUnit * product.Quantity) * product.DiscountPerItem / 100 / product.Quantity) * 100 / 107;
                                            break;
                                        case ProductDiscountTypes.Percent:
                                            discountVal = (product.DiscountPerItemValue / product.Quantity) * 100 / 107;
                                            break;
                                    }
                                }
                                else
                                {
                                    priceVal = product.PricePerUnit;
                                    // Without VAT inclusion, the discount is simply the line's
                                    // discount value spread over its quantity.
                                    discountVal = (product.DiscountPerItemValue / product.Quantity);
                                }
                            }

                            // Each row records quantity both as Quantity and Amount and leaves
                            // Price and Total at zero. VatRate is set only when the VAT was
                            // removed above. RowIndex keeps the item's line number.
                            invetories.Add(new ProductInventory
                            {
                                RowIndex = product.No,
                                CompanyId = _currentProfile.Company.Id,
                                DocumentSerial = mongo.DocumentSerial,
                                Type = (InventoryType)inventoryType,
                                ProductId = product.Id.Value,
                                PublishedOn = mongo.PublishedOn,
                                UnitPrice = priceVal,
                                Price = 0,
                                Quantity = product.Quantity,
                                Amount = product.Quantity,
                                IsDelete = false,
                                DocumentType = documentType,
                                DocumentId = document.Id,
                                Total = decimal.Zero,
                                VatRate = isVat ? _vatRate : 0,
                                DocumentCreatedOn = document.CreatedOn,
                                Discount = discountVal,
                                MovingStock = false
                            });
                        }
                    }
                });
            });

            // AddModify saves all rebuilt rows in one call, after the earlier delete of this
            // document type's rows.
            _productInventoryHandler.Save(CreateUpdateMode.AddModify, invetories.ToArray());
        }

        /// <summary>
        /// Rebuilds the debit-note stock rows from all non-deleted debit notes of the company,
        /// passing inventory type 3 (cast to InventoryType inside CreateProductInventory).
        /// </summary>
        public void DebitNotePriceAdjustment()
        {
            var docs = _debitNoteHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete).ToList();
            // With no debit notes, CreateProductInventory is not called, so the existing
            // debit-note rows are not deleted.
            if (docs.Count() > 0)
            {
                // รายการส่งคืน
                this.CreateProductInventory<DebitNote>(DocumentTypes.DebitNote, 3, docs);
            }
        }

        /// <summary>
        /// Same flow as DebitNotePriceAdjustment, for credit notes with inventory type 1.
        /// </summary>
        public void CreditNoteNoReturnStock()
        {
            var docs = _creditNoteHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete).ToList();
            if (docs.Count() > 0)
            {
                // รายการส่งคืน
                this.CreateProductInventory<CreditNote>(DocumentTypes.CreditNote, 1, docs);
            }
        }

        public void CreateStockCards()
        {
            // delete migrated
            ResetStockCards();

            // Entity Framework reads this value in seconds, so the stored procedure may run for up
            // to 90 minutes before it times out.
            _context.Database.CommandTimeout = 5400;
            var inventories = _context.Database.SqlQuery<InventoryStockCard>(
                "MigrateDallaNixStockCard @companyId", new SqlParameter()
                {
                    ParameterName = "@companyId",
                    Value = _currentProfile.Company.Id
                }).ToList();

            // When the procedure returns nothing, the Mongo inventory stays empty after the reset
            // and the adjustment serial tickets are left untouched.
            if (inventories.Count() > 0)
            {
                // get ref invoice or credit note
                // หา CreditNote ที่แนบบิล
                var cnIds = inventories.Where(c => c.DocumentType == DocumentTypes.CreditNote).Select(s => s.DocumentId).ToList();
                // This narrows the credit-note ids to those that have a document reference to an
                // invoice. The list is used below to decide which credit-note rows stay in the
                // calculation.
                if (cnIds.Count() > 0)
                {
                    cnIds = _docRefHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && cnIds.Contains(c.DocumentId) &&
                        c.DocumentType == DocumentTypes.CreditNote && c.ReferenceDocumentType == DocumentTypes.Invoice).Select(s => s.DocumentId).ToList();
                }

                // The stored procedure rows are mapped with AutoMapper into Mongo inventory
                // objects. The serial numbering and flags below change these objects in place
                // before they are saved.
                var productInventoryStockTrackingPool = Mapper.Map<InventoryStockCard[], MongoProductInventory[]>(inventories.ToArray());

                string adjPrefix = "ADJ";
                var documentSerials = new Dictionary<string, int>();
                // Adjustments are numbered in DocumentCreatedOn order, with a running sequence per
                // year and month key. Example: two adjustments in one month get ADJ + key + 0001
                // and 0002, and the first adjustment of the next month starts again at 0001 under
                // its own key.
                productInventoryStockTrackingPool
                    .Where(c => c.Type == InventoryType.Adjust || c.Type == InventoryType.AdjustMin)
                    .OrderBy(o => o.DocumentCreatedOn)
                    .ToList()
                    .ForEach(adj =>
                    {
                        var yearMonth = adj.DocumentCreatedOn.ToString("yyyy") + adj.DocumentCreatedOn.ToString("MM");
                        var seq = 0;
                        // FirstOrDefault on a dictionary yields a default pair whose Key is null
                        // when the month has no entry yet, which is what this check tests.
                        var lastDoc = documentSerials.Where(c => c.Key == yearMonth).FirstOrDefault();
                        if (lastDoc.Key != null)
                        {
                            yearMonth = lastDoc.Key;
                            seq = lastDoc.Value + 1;
                            documentSerials[lastDoc.Key] = seq;
                        }
                        else
                        {
                            seq = 1;
                            documentSerials.Add(yearMonth, seq);
                        }
                        adj.DocumentSerial = string.Format("{0}{1}{2}", adjPrefix, yearMonth, seq.ToString("0000"));
                    });

                // Rows are grouped by product and flagged before they are saved. A credit-note row
                // whose note has no invoice reference is excluded from calculation. Any other row
                // with ReferenceInvoice set to false is also excluded.
                productInventoryStockTrackingPool
                    .GroupBy(g => g.ProductId)
                    .Select(s => new
                    {
                        ProductId = s.Key,
                        Inventory = s.Select(item =>
                        {
                            if (item.DocumentType == DocumentTypes.CreditNote && !cnIds.Contains(item.DocumentId))
                            {
                                item.ExcludeCalculate = true;
                            }
                            else if (item.ReferenceInvoice.HasValue)
                            {
                                if (!item.ReferenceInvoice.Value)
                                    item.ExcludeCalculate = true;
                            }

                            // Adjust rows are given the increase reason and AdjustMin rows the
                            // decrease reason; other types keep the reason the mapping gave them.
                            if (item.Type == InventoryType.Adjust)
                            {
                                item.Reason = AdjustInventoryReason.InventoryIncrease;
                            }
                            else if (item.Type == InventoryType.AdjustMin)
                            {
                                item.Reason = AdjustInventoryReason.InventoryDecrease;
                            }

                            return item;
                        }).ToArray()
                    })
                    .OrderBy(o => o.ProductId)
                    .ToList()
                    .ForEach((group) =>
                    {
                        // ลบ productInventory ให้สะอาด เรียงใหม่
                        var deleteFilter = Builders<MongoProductInventory>.Filter.Eq(eq => eq.CompanyId, _currentProfile.Company.Id) &
                                Builders<MongoProductInventory>.Filter.Eq(eq => eq.ProductId, group.ProductId);
                        // Every Mongo inventory row of the company for this product is deleted
                        // before the group is saved, including rows not flagged IsMigrate. Each
                        // product's stock card therefore ends up holding exactly the rows the
                        // procedure returned.
                        _inventoryMongoHandler.DeleteMany(deleteFilter);
                        _inventoryMongoHandler.SaveDocument(group.Inventory);
                    });

                // reset docserial ticket

                // delete history
                var histories = _docSerialTicketHandler.FindList(c => c.DocumentType == DocumentTypes.InventoryAdjust
                && c.CompanyId == _currentProfile.Company.Id).ToArray();
                // Adjustment serial tickets of the company are deleted and rebuilt from
                // documentSerials, so each year and month that has adjustments gets a ticket whose
                // number is the last sequence given out.
                _docSerialTicketHandler.Delete(histories);

                // create history
                var tickets = new List<DocumentSerialTicket>();
                documentSerials.ToList().ForEach(d =>
                {
                    // The key is built as four year digits followed by two month digits, so these
                    // substrings and parses recover the year and month.
                    var yearStr = d.Key.Substring(0, 4);
                    var monthStr = d.Key.Substring(4, 2);
                    var year = int.Parse(yearStr);
                    var month = int.Parse(monthStr);

                    var ticket = new DocumentSerialTicket
                    {
                        CompanyId = _currentProfile.Company.Id,
                        DocumentType = DocumentTypes.InventoryAdjust,
                        RunningNumberType = RunningNumberType.Document,
                        RunningNumber = d.Value,
                        RunningNumberMonth = month,
                        RunningNumberYear = year
                    };
                    tickets.Add(ticket);
                });
                _docSerialTicketHandler.Save(CreateUpdateMode.AddModify, tickets.ToArray());
            }
        }

        /// <summary>
        /// Finds migrated credit notes attached to migrated invoices and loads both SQL records and
        /// their Mongo documents. Each credit-note line that does not match exactly one invoice
        /// line by product id and row number has its inventory row's ReferenceInvoice set to false.
        /// CreateStockCards excludes rows carrying that false flag from calculation.
        /// </summary>
        public void CreditNoteItemNonRefInvoice()
        {
            // หา CreditNote ที่แนบบิล
            var docRefs = _docRefHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id &&
                        c.DocumentType == DocumentTypes.CreditNote &&
                        c.ReferenceDocumentType == DocumentTypes.Invoice &&
                        !c.IsDelete &&
                        c.Type == DocumentReferenceTypes.Attach).ToList();

            // Without any attach references between credit notes and invoices, nothing is loaded
            // or changed.
            if (docRefs.Count() == 0)
            {
                return;
            }

            var cnIds = docRefs.Select(s => s.DocumentId).ToList();
            var invIds = docRefs.Select(s => s.ReferenceId).ToList();

            // list docs
            var cnTmp = _creditNoteHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && cnIds.Contains(c.Id) && c.IsMigrate).ToList();
            // Only non-deleted invoices flagged IsMigrate are loaded, so credit notes whose
            // invoice falls outside that set are skipped further down.
            var invTmp = _invoiceHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && invIds.Contains(c.Id) && c.IsMigrate).ToList();
            var cn = cnTmp.Select(s => (IDocument)s).ToList();
            var inv = invTmp.Select(s => (IDocument)s).ToList();
            var documents = cn.Concat(inv).ToList();
            var documentIds = documents.Select(s => new ObjectId(s.DocumentId)).ToList();

            // Credit notes and invoices are fetched from Mongo together in one query and then
            // paired with their SQL records by id string.
            var mongoDocuments = _mongoHandler.FindDocuments(documentIds).ToList();
            var models = new List<DocumentModel<IDocument, MongoDocument>>();
            documents.ForEach(document =>
            {
                var model = new DocumentModel<IDocument, MongoDocument>();
                model.Current = document;
                model.CurrentJson = mongoDocuments.Where(c => c.Id.ToString() == document.DocumentId).FirstOrDefault();
                models.Add(model);
            });

            // All non-deleted credit-note inventory rows of the company are loaded once and
            // searched in memory for each credit-note line.
            var cnInventory = _productInventoryHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id
                && (int)c.DocumentType == (int)DocumentTypes.CreditNote
                && !c.IsDelete).ToList();

            var noneRefs = new List<ProductInventory>();
            models.Where(c => c.Current.GetDocumentType() == DocumentTypes.CreditNote)
                .ToList()
                .ForEach(creditNote =>
                {
                    // The first reference is used when a credit note has more than one attached
                    // invoice.
                    var @ref = docRefs.Where(c => c.DocumentId == creditNote.Current.Id &&
                        c.DocumentType == DocumentTypes.CreditNote &&
                        c.ReferenceDocumentType == DocumentTypes.Invoice).FirstOrDefault();

                    // The invoice is null when the referenced invoice is not migrated or is
                    // deleted. Such a credit note is skipped.
                    var invoice = models.Where(c => c.Current.GetDocumentType() == DocumentTypes.Invoice && c.Current.Id == @ref.ReferenceId).FirstOrDefault();
                    if (invoice == null)
                    {
                        return;
                    }

                    var invoiceItems = invoice.CurrentJson.ProductItems.ToList();

                    // An invoice with no product items leaves every line of its credit note
                    // untouched.
                    if (invoiceItems.Count() > 0)
                    {
                        creditNote.CurrentJson.ProductItems.ForEach(product =>
                        {
                            // inv cn product exit
                            if (invoiceItems.Where(c => c.Id == product.Id && c.No == product.No).Count() != 1)
                            {
                                var cnInventoryItem = cnInventory.Where(c => c.DocumentId == creditNote.Current.Id &&
                                    c.ProductId == product.Id && c.RowIndex == product.No).FirstOrDefault();

                                // Lines without a matching inventory row, for example products
                                // without stock tracking, are skipped.
                                if (cnInventoryItem != null)
                                {
                                    cnInventoryItem.ReferenceInvoice = false;
                                    noneRefs.Add(cnInventoryItem);
                                }
                            }
                        });
                    }
                });

            if (noneRefs.Count() > 0)
            {
                // Only the flagged rows are saved, in one AddModify call.
                _productInventoryHandler.Save(CreateUpdateMode.AddModify, noneRefs.ToArray());
            }
        }
    }
}
