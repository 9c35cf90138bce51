/*
 * Uploads, records, deletes and downloads file attachments for documents of the current profile's
 * company. Uploads go through FileUploadHelper into a company documents folder, under a media-test
 * root in Development or stage, and become Media records. When a document id is given, those
 * records are linked to the document's gallery, which is created on first use. Delete and download
 * rebuild the same folder prefix so they reach the files stored by upload. Document references are
 * passed to the reference service unless the first one is of type Others.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.Util;
using Dallanix.Data;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Nancy;
using Newtonsoft.Json;
using Dallanix.Data.Models;
using Dallanix.Data.Extensions;

namespace Dallanix.Logic.Services.Document
{
    public class DocumentAttachmentService : IDocumentAttachmentService
    {
        private ICurrentProfile _currentProfile;
        private IDocumentReferenceService _documentReferenceService;
        private IDataHandler<Gallery> _galleryHandler;
        private IDataHandler<Data.Media> _mediaHandler;

        public DocumentAttachmentService(ICurrentProfile currentProfile,
            IDataHandler<Gallery> galleryHandler,
            IDataHandler<Data.Media> mediaHandler,
            IDocumentReferenceService documentReferenceService)
        {
            _currentProfile = currentProfile;
            _galleryHandler = galleryHandler;
            _mediaHandler = mediaHandler;
            _documentReferenceService = documentReferenceService;
        }

        /// <summary>
        /// Only the first reference's Type is checked, and that one type is passed on for the whole
        /// list. When it is Others, nothing is saved and true is returned. A null list throws,
        /// while an empty list compares the type's default value against Others.
        /// </summary>
        public virtual bool AttachDocumentsAsReference<T>(long id, string documentSerial, List<DocumentReference> documentReferences)
            where T : class, IDocument
        {
            if (documentReferences.Select(s => s.Type).FirstOrDefault() != DocumentReferenceTypes.Others)
            {
                return _documentReferenceService.Add(id, documentSerial,
                    documentType: typeof(T).GetDocumentType(),
                    documentReferences, documentReferenceType: documentReferences.Select(s => s.Type).FirstOrDefault());
            }
            return true;
        }

        public IList<Media> SaveUploadAttachment<T>(long documentId,
            IList<Media> _fileInfo,
            IDataHandler<T> dataHandler) where T : class, IDocument
        {
            if (_fileInfo != null)
            {
                // All files in a batch share one order number, taken from the first file. A value
                // of 0 means none was set, and it triggers the lookup below when a gallery already
                // exists.
                var orderNumber = _fileInfo.FirstOrDefault()?.OrderNumber ?? 0;
                // The company and IsDelete filters mean a document of another company, or a
                // deleted one, is not matched.
                var doc = dataHandler.Find(c => c.CompanyId == _currentProfile.Company.Id &&
                                               c.Id == documentId && !c.IsDelete, x => x.Gallery);

                // A document without a gallery gets a new one, saved first so its generated Id can
                // be written to GalleryId before the document is saved again. In this branch the
                // order number is kept as it is.
                if (doc.Gallery == null)
                {
                    doc.Gallery = new Gallery();
                    _galleryHandler.Save(CreateUpdateMode.InsertAll, doc.Gallery);
                    doc.GalleryId = doc.Gallery.Id;
                    dataHandler.Save(CreateUpdateMode.Modify, doc);
                }
                else if (orderNumber == 0)
                {
                    // The next number is one past the highest non-deleted number in the gallery;
                    // for example, existing numbers 0, 2 and 5 give 6. With no numbered media, the
                    // null result falls back to 0.
                    orderNumber = _mediaHandler.FindList(o => o.GalleryId == doc.Gallery.Id && !o.IsDeleted && o.OrderNumber != null).OrderByDescending
                        (o => o.OrderNumber).FirstOrDefault()?.OrderNumber + 1 ?? 0;
                }

                // Each file is stamped with gallery, company, user and visibility before the bulk
                // insert, because uploaded Media entities do not carry these yet.
                foreach (var fi in _fileInfo)
                {
                    fi.OrderNumber = orderNumber;
                    fi.IsDeleted = false;
                    fi.IsDisplay = true;
                    fi.GalleryId = doc.Gallery.Id;
                    fi.CreatedOn = System.DateTime.Now;
                    fi.CompanyId = _currentProfile.Company.Id;
                    fi.UserId = _currentProfile.User.Id;
                }

                _mediaHandler.Save(CreateUpdateMode.InsertAll, _fileInfo.ToArray());
            }

            // The saved list is not returned; the result is null whether or not anything was
            // saved.
            return null;
        }

        public Task<IList<Media>> UploadDocumentAttachmentAsync<T>(long documentId,
            List<HttpFile> files,
            IDataHandler<T> dataHandler,
            int orderNumber = 0) where T : class, IDocument
        {
            // The upload runs synchronously on the calling thread, and its result is wrapped in a
            // completed task.
            return Task.FromResult(UploadDocumentAttachment(documentId, files, dataHandler, orderNumber));
        }

        public virtual IList<Media> UploadDocumentAttachment<T>(long documentId,
            List<HttpFile> files,
            IDataHandler<T> dataHandler,
            int orderNumber = 0)
            where T : class, IDocument
        {
            FileUploadHelper.FileUploadSettings _settings = new FileUploadHelper.FileUploadSettings();
            _settings.PathPrefix = _currentProfile.Company.Id.ToString() + "/documents/";
            // Development and stage store files under a media-test root; every other environment
            // value uses the company folder directly.
            if (ConfigurationManager.GetAppSetting("Environment").ToString() == "Development" || ConfigurationManager.GetAppSetting("Environment").ToString() == "stage")
            {
                _settings.PathPrefix = "media-test/" + _settings.PathPrefix;
            }
            _settings.SubPaths.Add("", new FileUploadHelper.UploadConfiguration());
            _settings.ThumbPath = "";
            List<Media> result = new List<Media>();

            foreach (HttpFile file in files)
            {
                Media entity = new Media();
                // Url keeps the stored file name and Description keeps the original upload name;
                // download later hands Description back as the file name.
                FileUploadHelper.UploadedFileInfo uploadedFileInfo = FileUploadHelper.UploadFile(file.Value, _settings, file.Name);
                entity.Url = uploadedFileInfo.FileName;
                entity.Description = uploadedFileInfo.OriginalName;
                entity.MediaType = (int)uploadedFileInfo.MediaType;
                entity.CreatedOn = System.DateTime.Now;
                entity.IsDeleted = false;
                entity.Path = _currentProfile.MediaFolder + uploadedFileInfo.FilePath;
                entity.OrderNumber = orderNumber;
                result.Add(entity);
            }
            // Without a positive document id, the Media entities are only returned, not saved, and
            // have no gallery, company or user set.
            if (documentId > 0)
            {
                this.SaveUploadAttachment(documentId, result, dataHandler);
            }
            return result;
        }

        public virtual bool DeleteDocumentAttachment(long mediaId, string fileName)
        {
            if (mediaId > 0)
            {
                // This is a soft delete: the record is flagged rather than removed, and only a
                // record of the current company matches.
                var mediaList = _mediaHandler.Find(m => m.Id == mediaId && m.CompanyId == _currentProfile.Company.Id);
                if (mediaList != null)
                {
                    mediaList.IsDeleted = true;
                    _mediaHandler.Save(CreateUpdateMode.Modify, mediaList);
                }
            }
            
            // The stored file is deleted by fileName whether or not a record was found or mediaId
            // was positive, using the same prefix rule as upload.
            FileUploadHelper.FileUploadSettings _fileUploadSettings =
                new FileUploadHelper.FileUploadSettings()
                {
                    PathPrefix = _currentProfile.Company.Id.ToString() + "/documents/",
                    SubPaths = { { "", new FileUploadHelper.UploadConfiguration() } },
                    ThumbPath = ""
                };
            if (ConfigurationManager.GetAppSetting("Environment").ToString() == "Development" || ConfigurationManager.GetAppSetting("Environment").ToString() == "stage")
            {
                _fileUploadSettings.PathPrefix = "media-test/" + _fileUploadSettings.PathPrefix;
            }
            FileUploadHelper.DeletFile(_fileUploadSettings, fileName);

            return true;
        }

        public Stream DowloadDocumentAttachment(long mediaId, out string filename)
        {
            // An empty name and an empty stream are returned when mediaId is not positive or no
            // matching record exists.
            filename = string.Empty;
            if (mediaId > 0)
            {
                var media = _mediaHandler.Find(m => m.Id == mediaId && m.CompanyId == _currentProfile.Company.Id);
                if (media != null)
                {
                    filename = media.Description;
                    FileDownloadHelper.FileDownloadSettings _fileDownloadSettings =
                        new FileDownloadHelper.FileDownloadSettings()
                        {
                            CompanyName = _currentProfile.Company.NameLocal,
                            PathPrefix = _currentProfile.Company.Id.ToString() + "/documents/"
                        };

                    // The names are compared case-insensitively, and a match swaps the documents
                    // folder for expense in the prefix.
                    if (media.Url.ToLower() == media.Description.ToLower())
                    {
                        // is expense
                        _fileDownloadSettings.PathPrefix = _fileDownloadSettings.PathPrefix.Replace("/documents/", "/expense/");
                    }

                    if (ConfigurationManager.GetAppSetting("Environment").ToString() == "Development" || ConfigurationManager.GetAppSetting("Environment").ToString() == "stage")
                    {
                        _fileDownloadSettings.PathPrefix = "media-test/" + _fileDownloadSettings.PathPrefix;
                    }

                    // The whole file is read into a byte array before being wrapped, so it is held
                    // fully in memory.
                    return new MemoryStream(FileDownloadHelper.DownloadFileToByteArray(media.Url,
                        _fileDownloadSettings, media.Description));
                }
            }
            return new MemoryStream();
        }

        public byte[] DownloadFile(string documentType, string fileName, FileDownloadHelper.FileDownloadSettings _setting, string path, string originalFileName = null)
        {
            // The address is built from path, documentType, a folder for the media type and the
            // file name; for example, base/ with invoice and a.pdf gives base/invoice/pdfs/a.pdf.
            // Types not listed here get no type folder.
            path = path + documentType + "/";
            var mediatype = FileUploadHelper.getMediaType(fileName);
            if (mediatype == MediaTypes.PDF){
                path += "pdfs/";
            }
            else if(mediatype == MediaTypes.Excel){
                path += "excels/";
            }
            else if(mediatype == MediaTypes.PowerPoint){
                path += "pptxs/";
            }
            else if(mediatype == MediaTypes.Word){
                path += "docs/";
            }
            else if(mediatype == MediaTypes.Image){
                path += "images/";
            }

            // The download is synchronous, and any WebClient error propagates to the caller.
            using (System.Net.WebClient wc = new System.Net.WebClient()) {
                byte[] fine = wc.DownloadData(path + fileName);

                return fine;
            }
        }
    }

}
