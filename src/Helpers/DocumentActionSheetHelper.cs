using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Mongo;

namespace Dallanix.Logic.Helpers
{
    /// <summary>
    /// Base of the per-type action sheets: holds the document, its Mongo copy and the references
    /// from it (referencedByMe) and to it (referencedToMe).
    /// </summary>
    public abstract class DocumentActionSheetHelper<T, TJson> : IDocumentActionSheetHelper<T>
        where T : class, IDocument
        where TJson : class, IMongoDocument
    {
        protected ICurrentProfile _currentProfile;
        protected T _document;
        protected TJson _mongoDocument;
        protected List<DocumentReference> _referencedByMe;
        protected List<DocumentReference> _referencedToMe;

        public DocumentActionSheetHelper(ICurrentProfile currentProfile, T document, TJson mongoDocument, List<DocumentReference> referencedByMe, List<DocumentReference> referencedToMe)
        {
            _currentProfile = currentProfile;
            _document = document;
            _mongoDocument = mongoDocument;
            _referencedByMe = referencedByMe;
            _referencedToMe = referencedToMe;
        }

        public abstract List<KeyValuePair<string, int>> GetSheet();

        /// <summary>
        /// True when a document of documentType refers to the given document. Only references whose
        /// IsDelete equals isDelete count; a null referencedToMe counts as none.
        /// </summary>
        protected bool hasDocRefToMe(T document, DocumentTypes documentType, bool isDelete = false)
        {
            if (_referencedToMe == null)
            {
                return false;
            }
            return _referencedToMe.Any(c => c.ReferenceId == document.Id && c.DocumentType == documentType && c.IsDelete == isDelete);
        }
    }
}
