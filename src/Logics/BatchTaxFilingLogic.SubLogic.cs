/*
 * Links documents to a batch tax filing and unlinks them, each time through
 * DataContext.UpdateDocument with an in-place change applied to each matched document. The generic
 * methods pick out the filing's items of a single DocumentType, and the caller's T must be the
 * matching document class. Documents that have a supplier invoice status are set to PayAndFiled
 * when linked and to NotFiled when cleared. The other documents only get BatchTaxFilingId set or
 * nulled. The clear methods and SetPaymentBatchFiling read the shared _model field, and
 * SetPaymentBatchFiling also refreshes module settings and saves.
 */
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Interfaces;
using System.Linq.Expressions;
using PagedList;

namespace Dallanix.Logic.Logics
{
    public partial class BatchTaxFilingLogic
    {
        #region private Method UpdateDocumentBuy

        /// <summary>
        /// Sets BatchTaxFilingId to the parameter _model's id and marks each matched document
        /// PayAndFiled, scoped by organization and company; the _model parameter hides the class
        /// field of the same name.
        /// </summary>
        private void UpdateDocumentBuy<T>(DocumentTypes documentType, IEnumerable<long> Ids, BatchTaxFiling _model)
           where T : class, IDocument, IHasSupplierInvoice, IBatchTaxFilingItem
        {
            // Only items of documentType are selected, so one call touches only the documents of
            // that type even when the filing mixes purchase types.
            var ids = _model
                .Items
                .Where(c => c.DocumentType == documentType)
                .Select(c => c.DocumentId);

            DataContext.UpdateDocument<T>(
                ids,
                s =>
                {
                    s.BatchTaxFilingId = _model.Id;
                    s.SupplierInvoiceStatus = SupplierInvoiceStatus.PayAndFiled;
                    return s;
                },
                _model.OrganizationId,
                _model.CompanyId);
        }

        #endregion

        #region private Method UpdateDocumentWHT

        /// <summary>
        /// Works like UpdateDocumentBuy, but it only sets the filing link, because T has no
        /// supplier invoice status.
        /// </summary>
        private void UpdateDocumentWHT<T>(DocumentTypes documentType, IEnumerable<long> Ids, BatchTaxFiling _model)
         where T : class, IDocument, IBatchTaxFilingItem
        {
            var ids = _model
                .Items
                .Where(c => c.DocumentType == documentType)
                .Select(c => c.DocumentId);

            DataContext.UpdateDocument<T>(
                ids,
                s =>
                {
                    s.BatchTaxFilingId = _model.Id;
                    return s;
                },
                _model.OrganizationId,
                _model.CompanyId);
        }

        #endregion

        #region private Method ClearDocumentInBatchFilingItemBuy

        /// <summary>
        /// Unlinks the items of _model of one document type and resets their status to
        /// NotFiled. It is scoped by organization only, not by company.
        /// </summary>
        private void ClearDocumentInBatchFilingItemBuy<T>(DocumentTypes documentType)
            where T : class, IDocument, IHasSupplierInvoice, IBatchTaxFilingItem
        {
            var docIds = _model.Items.Where(c => c.DocumentType == documentType).Select(c => c.DocumentId);

            DataContext.UpdateDocument<T>(docIds,
            s =>
            {
                s.BatchTaxFilingId = null;
                s.SupplierInvoiceStatus = SupplierInvoiceStatus.NotFiled;
                return s;
            }, _model.OrganizationId);

        }

        #endregion

        #region private Method ClearDocumentInBatchFilingItemWHT

        /// <summary>
        /// Unlinks the withholding documents of _model of one document type. No status is reset,
        /// because these documents have none.
        /// </summary>
        private void ClearDocumentInBatchFilingItemWHT<T>(DocumentTypes documentType)
            where T : class, IDocument, IBatchTaxFilingItem
        {
            var docIds = _model.Items.Where(c => c.DocumentType == documentType).Select(c => c.DocumentId);

            DataContext.UpdateDocument<T>(docIds,
            s =>
            {
                s.BatchTaxFilingId = null;
                return s;
            }, _model.OrganizationId);
        }

        #endregion

        #region public Method SetPaymentBatchFiling

        /// <summary>
        /// Links the documents in batchTaxFiling.DocItems to that filing and marks them
        /// PayAndFiled, using the organization of the shared _model rather than that of
        /// batchTaxFiling.
        /// </summary>
        public void SetPaymentBatchFiling<T>(BatchTaxFiling batchTaxFiling)
          where T : class, IDocument, IHasSupplierInvoice, IBatchTaxFilingItem
        {


            DataContext.UpdateDocument<T>(
                batchTaxFiling.DocItems.Select(x => x.DocumentId),
                s =>
                {
                    s.BatchTaxFilingId = batchTaxFiling.Id;
                    s.SupplierInvoiceStatus = SupplierInvoiceStatus.PayAndFiled;
                    return s;
                },
                _model.OrganizationId);


            // ModuleSettings is set on _model before it is passed to
            // AssignBatchTaxFilingModuleSets.
            _model.ModuleSettings = _getModuleSettingUtility();
            _assignModuleViewUtility.AssignBatchTaxFilingModuleSets(_model);
            // SaveChanges runs last, after the document updates and the module assignment, and
            // commits whatever they left pending in DataContext.
            DataContext.SaveChanges();



        }

        #endregion
    }
}
