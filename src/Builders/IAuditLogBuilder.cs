/*
 * Contract for the audit builder: call Initialize, then set stage states, then save. Unlike the
 * class, Initialize has no default docId here, so callers using the interface must pass one.
 */
using Dallanix.Data;
using Dallanix.Data.Mongo;

namespace Dallanix.Logic.Builders
{
    public interface IAuditLogBuilder
    {
        void Initialize(DocumentTypes type, CreateUpdateMode mode, long docId);
        void SetAuditState(AuditState state);
        void SetDocumentCreateUpdateState(DocumentCreateUpdateState state);
        void SetDocumentElasticsearchState(DocumentElasticsearchState state);
        void SetDocumentReferenceRedisState(DocumentReferenceRedisState state);
        void SetDocumentChangeStatusState(DocumentChangeStatusState state);
        void SaveAuditLog();
        void SaveDocumentSource(IDocument documentsource, IMongoDocument mongosource);
        void SetDocumentCreateUpdateFailed(string failedReason);
    }
}
