/*
 * Contract for company and product image files: uploads take Nancy HttpFile sequences and return
 * info on each stored file, deletes take a stored file name, and product thumbnails can be
 * streamed back.
 */
using Core.Util;
using static Core.Util.FileUploadHelper;
using Nancy;
using System.Collections.Generic;
using System.IO;

namespace Dallanix.Logic.Interfaces.Service
{
    public interface IFileManagementService
    {
        IList<UploadedFileInfo> UploadCompanyLogo(IEnumerable<HttpFile> files);
        /// <summary>
        /// Only the QR code upload and ClearCompanyQRCode take a company id; the other uploads are
        /// not tied to an id here.
        /// </summary>
        IList<UploadedFileInfo> UploadCompanyQRCode(IEnumerable<HttpFile> files, long id);
        IList<UploadedFileInfo> UploadCompanyStamp(IEnumerable<HttpFile> files);
        IList<UploadedFileInfo> UploadSignature(IEnumerable<HttpFile> files);
        IList<UploadedFileInfo> UploadProductThumb(IEnumerable<HttpFile> files);

        void DeleteCompanyLogo(string fileName);
        void DeleteCompanyQRCode(string fileName);
        void DeleteCompanyRubberStamp(string fileName);
        void DeleteSignature(string fileName);
        void DeleteProductThumb(string fileName);

        void ClearCompanyQRCode(long id);
        Stream DownloadProductThumb(string fileName);
    }
}
