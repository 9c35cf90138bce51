/*
 * Declares a generic contract over a document type T, a class implementing IDocument, and a TJson
 * implementing IMongoDocument. It holds IRuleEngine objects through Attach, Detach and DetachAll,
 * beside Notify, Rerun and Complie methods that each take an IDocumentModel<T, TJson> and a
 * DocumentTypes value.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Mongo;

namespace Dallanix.Logic.GeneralLedger
{
    public interface IRulesComplierService<T, TJson>
        where T : class, IDocument
        where TJson : IMongoDocument
    {
        IDocumentModel<T, TJson> Document { get; set; }

        int rowAffected { get; set; }

        void Attach(IRuleEngine<T, TJson> rule);

        void Detach(IRuleEngine<T, TJson> rule);

        void DetachAll();

        void Notify(IDocumentModel<T, TJson> document, CreateUpdateMode mode, DocumentTypes documentType);

        void Notify(IDocumentModel<T, TJson> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus);

        void Rerun(IDocumentModel<T, TJson> document, DocumentTypes documentType);

        void Complie(long companyId, IDocumentModel<T, TJson> document, CreateUpdateMode mode, DocumentTypes documentType, int previousStatus);
    }
}
