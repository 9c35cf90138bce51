/*
 * Declares a Notify hook taking an expense document model, its save mode, document type and prior
 * status.
 */
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Data
{
    public interface IExpenseSupplierInvoiceResetNoRefundRule
    {
        void Notify(IDocumentModel<ExpenseList, MongoDocument> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus);
    }
}
