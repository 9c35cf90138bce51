/*
 * Declares the same Notify, Rerun and Complie signatures as IRulesComplierService under the same T
 * and TJson constraints. It has no Document or rowAffected properties and no Attach, Detach or
 * DetachAll members.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Mongo;

namespace Dallanix.Logic.GeneralLedger.Interfaces
{
    public interface IExternalRuleComplierService<T, TJson>
        where T : class, IDocument
        where TJson : IMongoDocument
    {
        void Notify(IDocumentModel<T, TJson> document, CreateUpdateMode mode, DocumentTypes documentType);

        void Notify(IDocumentModel<T, TJson> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus);

        void Rerun(IDocumentModel<T, TJson> document, DocumentTypes documentType);

        void Complie(long companyId, IDocumentModel<T, TJson> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus);
    }
}
