/*
 * Declares document attachment handling: saving and uploading Media, attaching documents as
 * references, deleting by media id, and downloading a stored file as a Stream. The generic methods
 * constrain T to a class implementing IDocument. The save and upload methods also take an
 * IDataHandler<T>, and the upload methods take an orderNumber that defaults to 0.
 */
using Dallanix.Data;
using Nancy;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dallanix.Logic.Interfaces
{
    public interface IDocumentAttachmentService
    {
        IList<Media> SaveUploadAttachment<T>(long documentId, IList<Media> _fileInfo, IDataHandler<T> dataHandler) where T : class, IDocument;

        bool AttachDocumentsAsReference<T>(long id, string documentSerial, List<DocumentReference> documentReferences) where T : class, IDocument;

        IList<Media> UploadDocumentAttachment<T>(long documentId, List<HttpFile> files, IDataHandler<T> dataHandler, int orderNumber = 0) where T : class, IDocument;

        Task<IList<Media>> UploadDocumentAttachmentAsync<T>(long documentId, List<HttpFile> files, IDataHandler<T> dataHandler, int orderNumber = 0) where T : class, IDocument;

        bool DeleteDocumentAttachment(long mediaId, string fileName);

        Stream DowloadDocumentAttachment(long mediaId, out string filename);
    }
}
