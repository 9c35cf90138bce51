/*
 * Adds two overridable partial-reference lookups to the generic document logic base; both return
 * null unless a subclass overrides them.
 */
using Dallanix.Data;
using Dallanix.Data.Mongo;

namespace Dallanix.Logic
{
    public abstract partial class BaseDocumentLogic<T, TJson>
     where T : class, IDocument
     where TJson : class, IMongoDocument, new()
	{
        /// <summary>
        /// Returns null rather than an empty list, so callers must check for null before iterating.
        /// </summary>
        public virtual System.Collections.Generic.List<Dallanix.Logic.Models.PartialReference> GetOldPartial(long documentId)
        {
            return null;
        }

        public virtual System.Collections.Generic.List<DocumentReference> GetDocumentSerialFromPartialQT(System.Collections.Generic.List<long> documentId)
        {
            return null;
        }
    }
}
