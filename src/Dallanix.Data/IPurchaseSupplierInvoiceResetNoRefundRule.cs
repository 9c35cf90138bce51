/*
 * Declares a Notify hook taking a purchase document model, its save mode, document type and prior
 * status.
 */
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Data
{
    public interface IPurchaseSupplierInvoiceResetNoRefundRule
    {
        void Notify(IDocumentModel<Purchase, MongoDocument> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus);
    }
}
