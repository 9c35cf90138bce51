/*
 * Manages batch tax filings for the current profile's company: changing their status, recording
 * payments, searching, and soft-deleting, plus an obsolete helper that links and unlinks buy
 * documents. Each public method runs its synchronous data-handler work inside Task.Run. A status
 * reversal from Paid to Unpaid and a payment with a collected amount both gather the serials of
 * purchase-tax documents tied to the filing and pass them to the paid rule. Deletion saves a soft
 * delete and detaches the buy and sell documents inside one database transaction, then notifies
 * both rules and enqueues a delete message once the transaction is committed.
 */
#region

using Elastic.Apm.Api;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.GeneralLedger.Rules;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Logics.Payments;
using PagedList;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Data.Entity;
using Dallanix.Logic.Exceptions;

#endregion

namespace Dallanix.Logic.Logics
{
    public partial class BatchTaxFilingLogic
    {
        /// <summary>
        /// Loads the filing only when it is not deleted and belongs to the current company, and
        /// throws a validation exception if none matches. The new status is saved even when it
        /// equals the old one, and the method returns true when the save affected at least one
        /// entity.
        /// </summary>
        public Task<bool> ChangeStatusAsync(long documentId, BatchTaxFilingStatus newStatus)
        {
            return Task.Run(() =>
            {
                var affectedEntities = 0;
                var current = _dataHandler.Find(c => c.CompanyId == _currentProfile.Company.Id
                                                    && !c.IsDelete
                                                    && c.Id == documentId);

                if (current == null)
                {
                    throw new FlowAdvanceException(ExceptionCode.DocumentCannotBeSaved, MessageTypes.Validation,
                                                   ExceptionCode.DocumentCannotBeSaved.ToString());
                }
                // The old status is kept before it is overwritten because both the reversal check
                // and the rule notification need it.
                var previousStatus = current.Status;
                current.Status = newStatus;
                current.ModifiedOn = DateTime.Now;
                current.ModifiedBy = _currentProfile.User.Id;

                affectedEntities = _dataHandler.Save(CreateUpdateMode.Update, current);

                // Reversal work runs only after a successful save of a Paid to Unpaid move on a
                // filing with a positive Value. For example, Paid to Unpaid with Value 100 takes
                // this branch, while Unpaid to Paid, or Value 0, only saves the status.
                if (affectedEntities > 0 && newStatus == BatchTaxFilingStatus.Unpaid && previousStatus == BatchTaxFilingStatus.Paid && current.Value > 0)
                {
                    if (current.MethodPayment == PaymentMethod.Cash)
                    {
                        // For cash payments, the collected amount goes back to the petty cash
                        // account. A missing PettyCashId is passed as 0 through GetValueOrDefault.
                        _bankTransferService.ReceivePaymentPettyCash(current.PettyCashId.GetValueOrDefault(),current.Collected);
                    }

                    // ToList loads the linked purchase-tax documents before the projection, so the
                    // Select runs in memory and keeps only each DocumentSerial.
                    var querySql = _dataHandlerPurchaseTax.FindList(docBuy => !docBuy.IsDelete
                                                     && docBuy.CompanyId == _currentProfile.Company.Id
                                                     && (docBuy.BatchTaxFilingId.HasValue && docBuy.BatchTaxFilingId.Value == documentId)).ToList().Select(c => new ProductItem()
                                                     {
                                                         DocumentSerial = c.DocumentSerial
                                                     }).ToList();

                    var model = new DocumentModel<BatchTaxFiling, MongoDocument>()
                    {
                        Current = current,
                        CurrentJson = new MongoDocument()
                        {
                            ProductItems = querySql
                        }
                    };
                    // The rule receives Update mode and the previous status as an int, so it can
                    // tell it is undoing a payment.
                    _batchTaxFilingPaidRule.Notify(model, CreateUpdateMode.Update, DocumentTypes.BatchTaxFiling,
                                               (int)previousStatus);
                }

                return affectedEntities > 0;
            });
        }
        /// <summary>
        /// The service applies the payment and returns the updated filing, or null. The method
        /// returns true exactly when that result is not null, even when nothing was collected.
        /// </summary>
        public Task<bool> AddPayment(long documentId, PaymentModel payment)
        {
            return Task.Run(() =>
            {
                var current = _payableBatchTaxFilingService.UpdateReceivePayment(payment, documentId);
                // A payment with no collected amount is still passed to the service, but the paid
                // rule is not notified about it.
                if (payment.AmountCollected > 0 && current != null)
                {
                    var querySql = _dataHandlerPurchaseTax.FindList(docBuy => !docBuy.IsDelete
                                                     && docBuy.CompanyId == _currentProfile.Company.Id
                                                     && (docBuy.BatchTaxFilingId.HasValue && docBuy.BatchTaxFilingId.Value == documentId)).ToList().Select(
                                                             c => new ProductItem()
                                                             {
                                                                 DocumentSerial = c.DocumentSerial
                                                             }).ToList();

                    var model = new DocumentModel<BatchTaxFiling, MongoDocument>()
                    {
                        Current = current,
                        CurrentJson = new MongoDocument()
                        {
                            ProductItems = querySql
                        }
                    };
                    // A new payment is reported as an Insert, with Unpaid given as the previous
                    // status.
                    _batchTaxFilingPaidRule.Notify(model, CreateUpdateMode.Insert, DocumentTypes.BatchTaxFiling,
                                                   (int)BatchTaxFilingStatus.Unpaid);
                }
                return current != null;

            });
        }

        /// <summary>
        /// Runs Search on the thread pool and returns its result unchanged.
        /// </summary>
        public Task<BatchTaxFilingListResult> FindResultByAsync(Data.Handlers.Documents.DocumentQuery _searchQuery)
        {
            return Task.Run(() =>
            {
                return Search(_searchQuery);
            });
        }

        /// <summary>
        /// Paid filings cannot be deleted; they raise the same exception as a missing or already
        /// deleted filing.
        /// </summary>
        public Task<bool> DeleteAsync(long documentId)
        {
            return Task.Run(() =>
            {
                var companyId = _currentProfile.Company.Id;
                var _model = _dataHandler.Find(c => c.CompanyId == _currentProfile.Company.Id
                                             && !c.IsDelete && c.Id == documentId);
                if (_model == null || _model.Status == BatchTaxFilingStatus.Paid)
                {
                    throw new FlowAdvanceException(ExceptionCode.DocumentCannotBeSaved, MessageTypes.Validation,
                                               ExceptionCode.DocumentCannotBeSaved.ToString());
                }
                _model.ModifiedOn = DateTime.Now;
                _model.ModifiedBy = _currentProfile.User.Id;
                // The delete is soft: the row is saved with IsDelete set, not removed.
                _model.IsDelete = true;
                var affectedEntities = 0;
                // The data handler's context is cast to InvoicingEntities to open a transaction,
                // and the save is enlisted through the underlying transaction.
                using (var trans = ((InvoicingEntities)_dataHandler.Context()).Database.BeginTransaction())
                {
                    try
                    {
                        affectedEntities = _dataHandler.Save(CreateUpdateMode.Update, trans.UnderlyingTransaction, _model);

                        if (affectedEntities > 0)
                        {
                            // Linked documents are detached only if the soft delete affected rows.
                            // Purchase and expense documents use the buy helper; invoices, cash
                            // sales, credit notes and debit notes use the sell helper.
                            BatchTaxFilingExtensions.RemoveBuyDocumentItemByBatchTaxFillingId(_model.Id, _dataHandlerPurchase, DocumentTypes.PaymentVoucher, companyId);
                            BatchTaxFilingExtensions.RemoveBuyDocumentItemByBatchTaxFillingId(_model.Id, _dataHandlerExpense, DocumentTypes.Expense, companyId);

                            BatchTaxFilingExtensions.RemoveSellDocumentItemByBatchTaxFillingId(_model.Id, _dataHandlerInvoice, DocumentTypes.Invoice, companyId);
                            BatchTaxFilingExtensions.RemoveSellDocumentItemByBatchTaxFillingId(_model.Id, _dataHandlerCashInvoice, DocumentTypes.CashSale, companyId);
                            BatchTaxFilingExtensions.RemoveSellDocumentItemByBatchTaxFillingId(_model.Id, _dataHandlerCreditNote, DocumentTypes.CreditNote, companyId);
                            BatchTaxFilingExtensions.RemoveSellDocumentItemByBatchTaxFillingId(_model.Id, _dataHandlerDebitNote, DocumentTypes.DebitNote, companyId);

                        }
                        trans.Commit();
                    }
                    catch(Exception ex) {
                        // On any failure the transaction is rolled back and the exception is
                        // rethrown, so no rule notification or queue message is sent.
                        trans.Rollback();
                        throw ex;
                    }
                    
                }
                
                // Unlike the payment paths, this model carries no CurrentJson, so the rules get no
                // product items.
                var _documentModel = new DocumentModel<BatchTaxFiling, MongoDocument>()
                {
                    Current = _model
                };
                
                // Both rules are notified after the commit, whether or not the save affected any
                // rows.
                _batchTaxFilingRule.Notify(_documentModel, CreateUpdateMode.Delete, DocumentTypes.BatchTaxFiling);
                _batchTaxFilingPaidRule.Notify(_documentModel, CreateUpdateMode.Delete, DocumentTypes.BatchTaxFiling);
                EnqueueMessage(_model.Id, MessageMode.Delete);

                return affectedEntities > 0;
            });
        }

        /// <summary>
        /// Sets the filing id on the checked buy documents of one type and detaches the unchecked
        /// ones that still point to the filing. It saves both groups together and returns the
        /// linked set.
        /// </summary>
        [Obsolete("use _updatBuyDocumentItem without send document Logic")]
        private IEnumerable<T> _updatBuyDocumentItem<T>(
            BatchTaxFilingResult model, 
            BatchTaxFiling _model, 
            IDataHandler<T> dataHandler,
            IDocumentLogic<IDocumentModel<T, MongoDocument>> documentLogicBuy,
            DocumentTypes documentType) where T: class, IDocument, IHasSupplierInvoice, IBatchTaxFilingItem
        {
            // Checked buy items of this document type are the ones the caller kept on the filing.
            var Ids = model.BuyItems.Where(c => c.CheckAble && c.DocumentType == documentType).Select(c => c.DocumentId);

            // Select is deferred, so this assignment runs each time the sequence is enumerated: at
            // ToArray, again when the ids are read, and again for any caller that enumerates the
            // returned value.
            var updateData = dataHandler
                .FindList(c => c.CompanyId == _currentProfile.Company.Id
                                                && !c.IsDelete
                                                && Ids.Contains(c.Id))
                .Select(s =>
                {
                    s.BatchTaxFilingId = _model.Id;
                    return s;
                });

            // Documents still linked to this filing but no longer checked are detached, and their
            // supplier invoice status goes back to Wait.
            var removeData = dataHandler
                  .FindList(c => c.CompanyId == _currentProfile.Company.Id
                                                && !c.IsDelete
                                                && !Ids.Contains(c.Id) && c.BatchTaxFilingId == _model.Id)
                  .Select(s =>
                    {
                        s.BatchTaxFilingId = null;
                        s.SupplierInvoiceStatus = SupplierInvoiceStatus.Wait;
                        return s;

                    });

            var updateDataSource = updateData.Concat(removeData);

                // Linked and unlinked documents are saved in a single call. If anything changed,
                // the buy document logic is queried with their ids, and the result of that query
                // is discarded.
                if (dataHandler.Save(CreateUpdateMode.Update, updateDataSource.ToArray()) > 0) {
                    documentLogicBuy.FindResultBy(_getDocumentQuery(updateDataSource.Select(doc => doc.Id).ToArray()));
                }

            // Only the linked documents are returned; the detached ones are left out.
            return updateData;
        }
    }
}
