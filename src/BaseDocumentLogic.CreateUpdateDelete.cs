/*
 * Deletes documents and creates or updates them, keeping the SQL row, the Mongo body, stock,
 * references, running serials and the search index in step. Delete flags the SQL row and reverses
 * its serial inside one database transaction. After the commit it cleans up deposits, references,
 * partial payments, accounting rules and stock, then pushes the change to Elasticsearch.
 * CreateUpdate threads one document model through a fixed chain of _handle steps, each returning
 * the model for the next. Their order matters: product items are settled before the stock check,
 * and an update's stock is processed before the Mongo body is replaced. Steps read the current
 * company and user from _currentProfile and branch on _documentType.
 */
using Core.Interface;
using Core.Resources;
using Elastic.Apm;
using Elastic.Apm.Api;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Extensions;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Elasticsearch;
using Dallanix.Elasticsearch.Interfaces;
using Dallanix.Elasticsearch.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Exceptions;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.WebSocket;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace Dallanix.Logic
{
    public abstract partial class BaseDocumentLogic<T, TJson>
        where T : class, IDocument
        where TJson : class, IMongoDocument, new()
    {
        /// <summary>
        /// Only the first id in the list is acted on; an empty list gives the default id 0.
        /// </summary>
        public virtual bool Delete(List<long> ids)
        {
            ISpan span = ApmHelper.GetSpan($"BaseDocumentLogic:Delete");

            IList<MongoProductInventory> mongoProductInventoryList = null;
            var id = ids.FirstOrDefault();

            var _ds = false;

            ISpan spanFindDoc = ApmHelper.GetSpan($"BaseDocumentLogic:Delete:FindDoc");
            // Only rows of the current company that are not already flagged deleted are found, so
            // a second delete of the same id throws here.
            var documant = _documentDataHandler.Find(c => c.Id == id && c.IsDelete == false && c.CompanyId == this._currentProfile.Company.Id);
            if (documant == null)
            {
                throw new FlowAdvanceException(ExceptionCode.DocumentCannotBeSaved, MessageTypes.Error, ExceptionCode.DocumentCannotBeSaved.ToString(), null);
            }

            // A document already attached to a batch tax filing cannot be deleted.
            if (documant is IBatchTaxFilingItem)
            {
                if (((IBatchTaxFilingItem)documant).BatchTaxFilingId != null)
                {
                    throw new FlowAdvanceException(ExceptionCode.DocumentBatchFilingCreated, MessageTypes.Error, ExceptionCode.DocumentBatchFilingCreated.ToString(), null);
                }
            }

            // These flags change only the in-memory entity; they reach the database through
            // SaveDocument inside the transaction below.
            documant.IsDelete = true;
            documant.ModifiedOn = DateTime.Now;

            // The stored Mongo body is loaded before anything changes, so the stock check, stock
            // processing and search update below all see it. new ObjectId throws if DocumentId is
            // not a valid object id string.
            TJson mongoDocument = _mongoHandler.FindDocument(new ObjectId(documant.DocumentId));

            if (_productInventoryLogic.IsInventoryDocument(_documentType))
            {
                // Current and Document point at the same entity, and CurrentJson and JsonDocument
                // at the same body. The stock rows returned here decide, further down, whether
                // stock is deleted.
                DocumentModel<T, TJson> currentDocumentModel = new DocumentModel<T, TJson>();
                currentDocumentModel.Current = documant;
                currentDocumentModel.CurrentJson = mongoDocument;
                currentDocumentModel.Document = currentDocumentModel.Current;
                currentDocumentModel.JsonDocument = currentDocumentModel.CurrentJson;
                mongoProductInventoryList = _handleCheckInventory(CreateUpdateMode.Delete, currentDocumentModel);

            }

            if (documant.PartialPaymentMethod == PartialPaymentMethod.BatchPayment)
            {
                // The ReferenceTo ids of this document's BatchPayment references are handed to the
                // cumulative logic so it can undo the batch.
                var docRef = _documentReferenceService.GetReferringToMe(documant).Where(d => d.DocumentReferenceType == (int)DocumentReferenceTypes.BatchPayment).Select(d => d.ReferenceTo).ToList();
                (this as BaseCumulativeDocumentLogic<T, TJson>).HandleBatchPartial(CreateUpdateMode.Delete, documant, docRef);
            }

            ApmHelper.StopSpan(spanFindDoc);

            var count = 0;
            // The context is taken from the data handler so that the document save and the serial
            // reversal share one transaction.
            var context = (InvoicingEntities)_documentDataHandler.Context();

            ISpan spanDeleteMongo = ApmHelper.GetSpan($"BaseDocumentLogic:Delete:BeginTransaction");
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The save counts as done only when SaveDocument reports at least one affected
                    // row.
                    _ds = _documentDataHandler.SaveDocument(CreateUpdateMode.Delete, new T[] { documant }) > 0;

                    if (_ds)
                    {
                        // The value returned by the reversal is kept for the Redis update after
                        // the commit.
                        count = _currentProfile.Company.ReverseDocumentSerialTicket(context, _documentType, (RunningNumberType)documant.RunningNumberType, documant.DocumentDate, documant.DocumentSerial);
                        transaction.Commit();
                    }
                    else
                    {
                        // A save with no rows is thrown inside the try, so it is rolled back like
                        // any other failure.
                        throw new FlowAdvanceException(ExceptionCode.DocumentCannotBeDeleted, MessageTypes.Error, $"failt to delete document.", null);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure, including the no-rows case above, reaches the caller as
                    // GenerateDocumentSerialFail carrying the original message.
                    transaction.Rollback();
                    throw new FlowAdvanceException(ExceptionCode.GenerateDocumentSerialFail, MessageTypes.Error, ex.Message.ToString(), null);
                }
            }
            ApmHelper.StopSpan(spanDeleteMongo);

            ISpan spanSetSerialToRedis = ApmHelper.GetSpan($"BaseDocumentLogic:Delete:SetDocumentSerialToRedis");
            // Redis is written only after a commit, because a rollback rethrows and never reaches
            // here. It receives one less than the reversal's result: a result of 5 stores 4.
            _currentProfile.Company.SetDocumentSerialToRedis(_documentType, documant.DocumentDate, (RunningNumberType)documant.RunningNumberType, count - 1);
            ApmHelper.StopSpan(spanSetSerialToRedis);


            ISpan spanDepositBeforeResetRef = ApmHelper.GetSpan($"BaseDocumentLogic:Delete:DepositChangeQtStatusBeforeResetRef");
            DocumentTypes type = documant.GetDocumentType();
            // For tax invoices, sales tax documents and cash sales, Deposit and DepositQuotation
            // references pointing at this document are passed on in Update mode. This runs before
            // the reference delete below, so those references are still read here.
            var cancelTaxDoctype = new List<DocumentTypes>() { DocumentTypes.InvoiceTax, DocumentTypes.SalesTax, DocumentTypes.CashSale };
            if (_ds && cancelTaxDoctype.Contains(type))
            {

                var _depositRefTypes = new List<DocumentReferenceTypes>() { DocumentReferenceTypes.Deposit, DocumentReferenceTypes.DepositQuotation };
                var docRef = _documentReferenceService.GetReferringToMe(documant).Where(x => _depositRefTypes.Contains((DocumentReferenceTypes)x.DocumentReferenceType)).ToList();
                if (docRef.Count() > 0)
                {
                    DocumentModel<T, TJson> documentModel = new DocumentModel<T, TJson>();
                    documentModel.Current = documant;
                    documentModel.CurrentJson = new TJson();
                    documentModel.Document = documentModel.Current;
                    documentModel.JsonDocument = documentModel.CurrentJson;
                    _handleDepositDocument(CreateUpdateMode.Update, documentModel, docRef);
                }
            }

            ApmHelper.StopSpan(spanDepositBeforeResetRef);

            ISpan spanDeleteReference = ApmHelper.GetSpan($"BaseDocumentLogic:Delete:DeleteReference");
            if (_ds)
            {
                // From here _ds carries the result of the reference delete. If that fails, the
                // partial, accounting and success steps are skipped and the method returns false,
                // though the SQL row is already committed as deleted.
                _ds = _documentReferenceService.Delete(documant);
            }

            ApmHelper.StopSpan(spanDeleteReference);

            // A null method counts as NoPartialPayment; only values above it in the enum trigger
            // partial-payment cleanup.
            var partial = documant.PartialPaymentMethod ?? PartialPaymentMethod.NoPartialPayment;
            if (_ds && partial > PartialPaymentMethod.NoPartialPayment)
            {
                DocumentModel<T, TJson> documentModel = new DocumentModel<T, TJson>();
                documentModel.Current = documant;
                documentModel.CurrentJson = new TJson();
                documentModel.Document = documentModel.Current;
                documentModel.JsonDocument = (TJson)documentModel.CurrentJson;
                _handlePartialDocument(CreateUpdateMode.Delete, documentModel);
            }

            // Accounting rules run in Delete mode only for documents that implement IGLDocument.
            if (documant is IGLDocument && _ds)
            {
                DocumentModel<T, TJson> documentModel = new DocumentModel<T, TJson>();
                documentModel.Current = documant;
                documentModel.CurrentJson = new TJson();
                documentModel.Document = documentModel.Current;
                documentModel.JsonDocument = (TJson)documentModel.CurrentJson;
                _handleAccountingRules(CreateUpdateMode.Delete, documentModel);
            }

            // The stock list is filled only for inventory document types, by the check before the
            // transaction. Mongo stock rows are removed first, then SQL stock under the type of
            // the first row.
            if (mongoProductInventoryList != null && mongoProductInventoryList.Count > 0)
            {
                _productInventoryLogic.DeleteProductInventory(documant.Id, _documentType);
                // The SQL stock rows go too, and stock on hand is recalculated.
                try
                {
                    _inventoryAdapter.ProcessInventory(CreateUpdateMode.Delete, new DocumentModel<IDocument, MongoDocument> { Current = documant, CurrentJson = mongoDocument as MongoDocument }, mongoProductInventoryList[0].Type);
                }
                catch (FlowDataException e)
                {
                    Logger.Write(e);
                }
            }

            // The search index is sent the deleted entity and its stored body whether or not the
            // reference steps succeeded.
            SendMessageUpdateES(documant, mongoDocument);

            if (_ds)
            {
                // OnDeleteSuccess receives a fresh empty TJson, not the stored Mongo body.
                DocumentModel<T, TJson> documentModel = new DocumentModel<T, TJson>();
                documentModel.Current = documant;
                documentModel.CurrentJson = new TJson();
                documentModel.Document = documentModel.Current;
                documentModel.JsonDocument = documentModel.CurrentJson;
                OnDeleteSuccess(documentModel);
            }

            ApmHelper.StopSpan(span);

            return _ds;
        }

        /// <summary>
        /// The work runs synchronously on the calling thread; the result is only wrapped in a
        /// completed task.
        /// </summary>
        public virtual Task<bool> CreateUpdateAsync(CreateUpdateMode _mode, IDocumentModel<T, TJson> document, bool updateElasticSearch = true)
        {
            return Task.FromResult(CreateUpdate(_mode, document, updateElasticSearch));
        }

        /// <summary>
        /// Returns true whenever it finishes; every failure surfaces as an exception from one of
        /// the steps.
        /// </summary>
        public virtual bool CreateUpdate(CreateUpdateMode _mode, IDocumentModel<T, TJson> document, bool updateElasticSearch = true)
        {
            ISpan span = ApmHelper.GetSpan($"{_documentType}:DocuemntLogic:CreateUpdate:{_mode}");

            // Sales person, contact and issue reason text are filled in on the Mongo body before
            // products and stock are handled.
            document = _handleSalesName(_mode, document);
            document = _handleContact(_mode, document);
            document = _handleIssueReasonCode(_mode, document);
            IList<MongoProductInventory> mongoProductInventoryList = null;

            // The business-rule flag computed here changes how product items are created or
            // updated inline.
            var isRefFromBlRule = _validateDocumentFromBlRule(_mode, document);

            document = _handleProductItem(_mode, document, isRefFromBlRule);
            // Stock is checked after _handleProductItem, so it sees the product items as that step
            // rewrote them.
            mongoProductInventoryList = _handleCheckInventory(_mode, document);
            document = _handleExpenseItem(_mode, document);
            // An edit's SQL stock rows and stock on hand, from the stored Mongo body compared with
            // the new one, so before the body is replaced; a shortfall is logged as on create.
            if (_mode == CreateUpdateMode.Update && mongoProductInventoryList != null && mongoProductInventoryList.Count > 0)
            {
                try
                {
                    _inventoryAdapter.ProcessInventory(_mode, new DocumentModel<IDocument, MongoDocument> { Current = document.Current, CurrentJson = document.CurrentJson as MongoDocument }, mongoProductInventoryList[0].Type);
                }
                catch (FlowDataException e)
                {
                    Logger.Write(e);
                }
            }
            document = _handleMongoDocument(_mode, document);
            document = _handleAttachment(_mode, document);
            document = _handleSqlDocument(_mode, document);

            // A running serial is assigned only on Create and ApiCreate, after the SQL document
            // has been handled.
            if (_mode == CreateUpdateMode.Create || _mode == CreateUpdateMode.ApiCreate)
            {
                document = _handleUpdateDocumentSerial(document);
            }

            if (_mode == CreateUpdateMode.Update)
            {
                // On update, partial-payment documents are recalculated only for tax invoices,
                // sales tax documents and cash sales.
                if (document.Current.GetDocumentType() == DocumentTypes.InvoiceTax ||
                        document.Current.GetDocumentType() == DocumentTypes.SalesTax ||
                        document.Current.GetDocumentType() == DocumentTypes.CashSale)
                {
                    document = _handlePartialDocument(_mode, document);
                }
            }

            // ApiCreate does not call OnCreateUpdateSuccess.
            if (_mode == CreateUpdateMode.Create || _mode == CreateUpdateMode.Update)
            {
                OnCreateUpdateSuccess(_mode, document);
            }

            if (mongoProductInventoryList != null && mongoProductInventoryList.Count > 0)
            {
                // _handleUpdateInventory runs for every mode that produced stock rows. SQL stock,
                // however, is processed here only on Create; Update was done before the body was
                // replaced, and ApiCreate gets no ProcessInventory call.
                _handleUpdateInventory(_mode, document, mongoProductInventoryList.ToArray());
                // The SQL stock rows and stock on hand of a new document, under the type of its
                // Mongo rows. The document is saved already: a stock the SQL check finds short (an
                // oversold product) is logged, as a worker would, and the save stands.
                if (_mode == CreateUpdateMode.Create)
                {
                    try
                    {
                        _inventoryAdapter.ProcessInventory(_mode, new DocumentModel<IDocument, MongoDocument> { Current = document.Current, CurrentJson = document.CurrentJson as MongoDocument }, mongoProductInventoryList[0].Type);
                    }
                    catch (FlowDataException e)
                    {
                        Logger.Write(e);
                    }
                }
            }

            if (_mode == CreateUpdateMode.Create || _mode == CreateUpdateMode.ApiCreate)
            {
                // New documents are indexed only when the search handler's IsTakeEs allows it.
                // Updates go through SendMessageUpdateES instead, and only when
                // updateElasticSearch is true.
                if (_documentESHandler.IsTakeEs())
                {
                    var documentES = MapElasticModel(document.Current, document.CurrentJson);
                    _documentESHandler.Add(_documentType, documentES);
                }
            }

            if (_mode == CreateUpdateMode.Update && updateElasticSearch)
            {
                SendMessageUpdateES(document.Current, document.CurrentJson);
            }
            ApmHelper.StopSpan(span);
            return true;
        }

        /// <summary>
        /// Only new documents (Create or ApiCreate) with a gallery and media are touched; on update
        /// the media are left as they are.
        /// </summary>
        protected IDocumentModel<T, TJson> _handleAttachment(CreateUpdateMode mode, IDocumentModel<T, TJson> document)
        {

            if(document.Current.Gallery != null)
            {
                if (mode == CreateUpdateMode.Create || mode == CreateUpdateMode.ApiCreate)
                {
                    if(document.Current.Gallery.Media != null)
                    {
                        // Order numbers start at 1 and follow list order, so three media get 1, 2
                        // and 3.
                        int orderNumber = 0;

                        document.Current.Gallery.Media.ToList().ForEach(m =>
                        {
                            m.CompanyId = _currentProfile.Company.Id;
                            m.CreatedOn = DateTime.Now;
                            m.IsDeleted = false;
                            m.UserId = _currentProfile.User.Id;
                            m.OrderNumber = ++orderNumber;
                            m.IsDisplay = true;
                        });
                    }
                }
            }

            return document;
        }

        /// <summary>
        /// Only MongoDocument bodies of revenue document types are changed. Every user of the
        /// current company is loaded, with User and Company included, and offered to
        /// SetSalesPerson.
        /// </summary>
        protected IDocumentModel<T, TJson> _handleSalesName(CreateUpdateMode mode, IDocumentModel<T, TJson> document)
        {
            if (document.CurrentJson is MongoDocument)
            {
                MongoDocument mongoDocument = document.CurrentJson as MongoDocument;

                if (this._documentType.GetFinancialAction() == FinancialActions.Revenue)
                {
                    IList<CompanyUser> companyUsers = _companyUserHandler.FindList(c => c.CompanyId == this._currentProfile.Company.Id, c => c.User, c => c.Company);
                    mongoDocument.SetSalesPerson(companyUsers.Select(c => c.User).ToList());
                }
                document.CurrentJson = mongoDocument as TJson;
            }
            return document;
        }

        /// <summary>
        /// Runs only when a contact name was typed but no contact id is set yet. The id and group
        /// returned by the contact service are then written back onto the body.
        /// </summary>
        protected IDocumentModel<T, TJson> _handleContact(CreateUpdateMode mode, IDocumentModel<T, TJson> document)
        {
            if (document.CurrentJson.ContactId == 0 && !string.IsNullOrWhiteSpace(document.CurrentJson.ContactName))
            {

                // With short cash invoices enabled, a cash sale whose name, lowercased and
                // stripped of whitespace, contains "cashsale" becomes a Personal contact with no
                // branch. For example, "Cash Sale" becomes "cashsale" and matches.
                if (_currentProfile.Company.CompanyPreferences.UseShortCashInvoice && _documentType == DocumentTypes.CashSale && Regex.Replace(document.CurrentJson.ContactName.ToLower(), @"\s+", "").Contains("cashsale"))
                {
                    document.CurrentJson.ContactGroup = ContactGroups.Personal;
                    document.CurrentJson.ContactBranch = document.CurrentJson.Branch = string.Empty;
                }

                // Revenue documents resolve the name as a customer, and all other documents as a
                // vendor.
                var contactType = _documentType.GetFinancialAction() == FinancialActions.Revenue ? ContactTypes.Customer : ContactTypes.Vendor;
                var result = _contactService.HandleContact(document.CurrentJson.ContactName, contactType, document.CurrentJson.ContactId, (MongoDocument)(IMongoDocument)document.CurrentJson);

                document.CurrentJson.ContactId = result.Id;
                document.CurrentJson.ContactGroup = result.ContactGroup;
            }
            return document;
        }

        /// <summary>
        /// Expense vouchers, bank transfer books and no-product deposits skip product handling. For
        /// other bodies with items, products are created or updated inline using the VAT-inclusive
        /// flag.
        /// </summary>
        protected IDocumentModel<T, TJson> _handleProductItem(CreateUpdateMode mode, IDocumentModel<T, TJson> document, bool isRefFromBlRule)
        {
            ISpan spanHandleProduct = ApmHelper.GetSpan($"{_documentType}:DocuemntLogic:_handleProductItem");
            if (document.CurrentJson is MongoDocument)
            {
                MongoDocument mongoDocument = document.CurrentJson as MongoDocument;
                bool isDepositNoProduct = mongoDocument.DepositDocumentType != null && mongoDocument.DepositDocumentType == DepositDocumentType.DepositNoProduct;
                if (mongoDocument.ProductItems != null && _documentType != DocumentTypes.ExpenseVoucher && _documentType != DocumentTypes.BankTransferBook && !isDepositNoProduct)
                {
                    mongoDocument.ProductItems = _productService.InlineCreateUpdate(mode, mongoDocument.ProductItems, mongoDocument.IsVatInclusive, isRefFromBlRule).ToList();
                    if (_currentProfile.Company.IsAdvance)
                    {
                        // Advance companies have each item's chart-of-accounts id checked after
                        // the inline product step.
                        mongoDocument.ProductItems = _productService.ValidateProductChartOfAccountId(mongoDocument.ProductItems).ToList();
                    }
                }

                document.CurrentJson = mongoDocument as TJson;
            }

            ApmHelper.StopSpan(spanHandleProduct);
            return document;
        }

        protected IDocumentModel<T, TJson> _handleRefDocumentItem(CreateUpdateMode mode, IDocumentModel<T, TJson> document)
        {
            if (document.CurrentJson is MongoDocument)
            {
                MongoDocument mongoDocument = document.CurrentJson as MongoDocument;

                document.CurrentJson = mongoDocument as TJson;
            }
            return document;
        }

        /// <summary>
        /// Only credit and debit notes with a reason code are changed. Enum.Parse throws if the
        /// code is not a member name of the note's reason enum.
        /// </summary>
        private IDocumentModel<T, TJson> _handleIssueReasonCode(CreateUpdateMode mode, IDocumentModel<T, TJson> document)
        {
            if (_documentType == DocumentTypes.CreditNote || _documentType == DocumentTypes.DebitNote)
            {
                var mongoM = document.CurrentJson as MongoDocument;
                if (!string.IsNullOrWhiteSpace(mongoM.IssueReasonCode))
                {
                    if (_documentType == DocumentTypes.CreditNote)
                    {
                        var eIssucCodeCn = (IssueReasonCreditNote)Enum.Parse(typeof(IssueReasonCreditNote), mongoM.IssueReasonCode);
                        // For the two invalid-code-replace reasons, the reason text is kept as
                        // entered. For every other reason, Thai and English texts are loaded from
                        // the LblETax resources under the reason's name.
                        var editList = new List<IssueReasonCreditNote>() { IssueReasonCreditNote.PreCompleteInvalidCodeReplace, IssueReasonCreditNote.CompleteInvalidCodeReplace };
                        if (!editList.Contains(eIssucCodeCn))
                        {
                            mongoM.IssueReasonText = LblETax.ResourceManager.GetString(eIssucCodeCn.ToString(), new CultureInfo("th"));
                            mongoM.IssueReasonTextForeign = LblETax.ResourceManager.GetString(eIssucCodeCn.ToString(), new CultureInfo("en"));
                        }
                    }
                    else if (_documentType == DocumentTypes.DebitNote)
                    {
                        var eIssucCodeDn = (IssueReasonDebitNote)Enum.Parse(typeof(IssueReasonDebitNote), mongoM.IssueReasonCode);
                        var editList = new List<IssueReasonDebitNote>() { IssueReasonDebitNote.PreCompleteInvalidCodeReplace, IssueReasonDebitNote.CompleteInvalidCodeReplace };
                        if (!editList.Contains(eIssucCodeDn))
                        {
                            mongoM.IssueReasonText = LblETax.ResourceManager.GetString(eIssucCodeDn.ToString(), new CultureInfo("th"));
                            mongoM.IssueReasonTextForeign = LblETax.ResourceManager.GetString(eIssucCodeDn.ToString(), new CultureInfo("en"));
                        }
                    }
                    document.CurrentJson = mongoM as TJson;
                }
            }
            return document;
        }

        /// <summary>
        /// Applies only to expense vouchers with a MongoDocument body; ProductItems must not be
        /// null there, because ForEach is called on it directly.
        /// </summary>
        protected virtual IDocumentModel<T, TJson> _handleExpenseItem(CreateUpdateMode mode, IDocumentModel<T, TJson> document)
        {
            if (document.CurrentJson is MongoDocument && _documentType == DocumentTypes.ExpenseVoucher)
            {
                MongoDocument mongoDocument = document.CurrentJson as MongoDocument;
                mongoDocument.ProductItems.ForEach(item =>
                {
                    item.ExpenseDescription = item.ExpenseDescription;
                    item.ExpenseSystemCode = item.ExpenseSystemCode;
                    item.ExpenseCategoryId = item.ExpenseCategoryId;
                    item.ExpenseCategoryNameLocal = item.ExpenseCategoryNameLocal;
                    item.ExpenseCategoryNameForeign = item.ExpenseCategoryNameForeign;

                    item.ExpenseDebitId = item.ExpenseDebitId;
                    item.ExpenseDebitCategory = item.ExpenseDebitCategory;
                    item.ExpenseDebitCode = item.ExpenseDebitCode;
                    item.ExpenseDebitNameLocal = item.ExpenseDebitNameLocal;
                    item.ExpenseDebitNameForeign = item.ExpenseDebitNameForeign;

                    item.ExpenseCreditId = item.ExpenseCreditId;
                    item.ExpenseCreditCategory = item.ExpenseCreditCategory;
                    item.ExpenseCreditCode = item.ExpenseCreditCode;
                    item.ExpenseCreditNameLocal = item.ExpenseCreditNameLocal;
                    item.ExpenseCreditNameForeign = item.ExpenseCreditNameForeign;

                });
                document.CurrentJson = mongoDocument as TJson;
            }
            return document;
        }
    }
}
