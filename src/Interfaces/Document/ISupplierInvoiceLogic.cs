/*
 * Covers supplier invoices from creation to attachments. Invoices can be created or updated by
 * mode, searched with a DocumentQuery, deleted, given a new status, and queued as a message.
 * Attachments can be uploaded, saved, deleted and downloaded. The alias N stands for
 * SupplierInvoiceResult, which CreateUpdateAsync returns and EnqueueMessage takes back.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Models;
using Nancy;
using N = Dallanix.Logic.Models.SupplierInvoiceResult;

namespace Dallanix.Logic.Interfaces.Document
{
    public interface ISupplierInvoiceLogic
    {
        Task<N> CreateUpdateAsync(CreateUpdateMode mode, Data.SupplierInvoice model);

        Task<PurchaseTaxListResult> FindResultByAsync(
            DocumentQuery _searchQuery);

        Task<bool> DeleteAsync(long documentId);

        Task<PurchaseTaxResult> EnqueueMessage(N document, MessageMode messageMode);

        Task<bool> ChangeStatusAsync
        (long refDocumentId, DocumentTypes documentType, SupplierInvoiceStatus newStatus);

        IList<Media> SaveUploadAttachment(
            long documentId,
            IList<Media> _fileInfo);

        Task<IList<Media>> UploadAttachmentAsync(long documentId, List<HttpFile> files);

        bool DeleteAttachment(long mediaId, string fileName);

        /// <summary>
        /// The content comes back as a stream, and the stored file name comes back through the out
        /// parameter.
        /// </summary>
        Stream DowloadAttachment(long mediaId, out string filename);
    }
}
