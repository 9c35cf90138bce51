/*
 * Plain settable implementation of IDocumentModel that holds a document and its Mongo body in two
 * pairs, with no logic or checks.
 */
using Dallanix.Data.Mongo;

namespace Dallanix.Data.Models.DocumentModels
{
    public class DocumentModel<T, TJson> : IDocumentModel<T, TJson>
        where T : IDocument
        where TJson : IMongoDocument
    {
        public T Current { get; set; }
        public TJson CurrentJson { get; set; }
        public T Document { get; set; }
        public TJson JsonDocument { get; set; }
    }
}
