/*
 * Builds upload, delete and download settings for company logos, bank-account QR codes, rubber
 * stamps, user signatures and product thumbnails, then hands them to the shared file helpers. Each
 * upload method fills a FileUploadSettings with a path prefix, a set of sub paths each with its
 * own Point setting, and the thumb sub path. Its matching delete method rebuilds the same
 * settings, so the two must be changed together or deletes will look in other folders. Every
 * upload passes through the private UploadFile, which prefixes the returned paths with the
 * profile's media folder. Company paths use the current company id; signatures use the current
 * user id instead.
 */
using Dallanix.Logic.Interfaces.Service;
using Nancy;
using System.IO;
using System.Collections.Generic;
using Core.Util;
using static Core.Util.FileUploadHelper;
using static Core.Util.FileDownloadHelper;
using Dallanix.Logic.Logics;
using System.Linq;

namespace Dallanix.Logic.Services
{
    public class FileManagementService : IFileManagementService
    {
        private ICurrentProfile _currentProfile;
        private BankAccountLogic _bankAcctLogic;
        /// <summary>
        /// Both dependencies are kept for the life of the service; the profile supplies the company
        /// or user id on every call, so paths always follow whoever is signed in.
        /// </summary>
        public FileManagementService(ICurrentProfile currentProfile, BankAccountLogic bankAccountLogic)
        {
            _currentProfile = currentProfile;
            _bankAcctLogic = bankAccountLogic;
        }

        public IList<UploadedFileInfo> UploadCompanyLogo(IEnumerable<HttpFile> files)
        {

            FileUploadSettings _settings = new FileUploadSettings();
            // With company id 42 the prefix is "42/", so logos share that root with rubber stamps,
            // which use the same prefix.
            _settings.PathPrefix = _currentProfile.Company.Id.ToString() + "/";
            _settings.SubPaths.Add("thumbs/", new UploadConfiguration() { Point = new System.Drawing.Point(130, 0) });
            _settings.SubPaths.Add("previews/", new UploadConfiguration() { Point = new System.Drawing.Point(500, 0) });
            // The empty key is the main image folder directly under the prefix, next to "thumbs/"
            // and "previews/".
            _settings.SubPaths.Add("", new UploadConfiguration() { Point = new System.Drawing.Point(350, 75) });
            _settings.ThumbPath = "thumbs/";

            return UploadFile(files, _settings);
        }

        public void DeleteCompanyLogo(string fileName)
        {
            FileUploadSettings _settings = new FileUploadSettings();
            // Must match the settings in UploadCompanyLogo exactly, because DeleteFile works out
            // the folders to remove from them.
            _settings.PathPrefix = _currentProfile.Company.Id.ToString() + "/";
            _settings.SubPaths.Add("thumbs/", new UploadConfiguration() { Point = new System.Drawing.Point(130, 0) });
            _settings.SubPaths.Add("previews/", new UploadConfiguration() { Point = new System.Drawing.Point(500, 0) });
            _settings.SubPaths.Add("", new UploadConfiguration() { Point = new System.Drawing.Point(350, 75) });
            _settings.ThumbPath = "thumbs/";


            DeleteFile(_settings, fileName);

        }

        public IList<UploadedFileInfo> UploadCompanyQRCode(IEnumerable<HttpFile> files,long id)
        {
            FileUploadSettings _settings = new FileUploadSettings();
            // QR codes get their own "qrCodes/" folder, for example "42/qrCodes/", and their main
            // image uses Point(244, 0) instead of the logo's Point(350, 75).
            _settings.PathPrefix = _currentProfile.Company.Id.ToString() + "/qrCodes/";
            _settings.SubPaths.Add("thumbs/", new UploadConfiguration() { Point = new System.Drawing.Point(130, 0) });
            _settings.SubPaths.Add("previews/", new UploadConfiguration() { Point = new System.Drawing.Point(500, 0) });
            _settings.SubPaths.Add("", new UploadConfiguration() { Point = new System.Drawing.Point(244, 0) });
            _settings.ThumbPath = "thumbs/";

            var result = UploadFile(files, _settings);
            // Only the first uploaded file is linked to the bank account; any further files are
            // still uploaded and returned, but not saved.
            var file = result.FirstOrDefault();

            if(file != null)
            {
                // file.FilePath already starts with the media folder, added by UploadFile. The
                // stored path adds the prefix, "images/" and the file name; for company 42 and
                // "qr.png" it ends in "42/qrCodes/images/qr.png".
                _bankAcctLogic.SaveQRCode(id, file.FilePath + _settings.PathPrefix + "images/" + file.FileName);
            }

            return result;
        }

        public void DeleteCompanyQRCode(string fileName)
        {
            FileUploadSettings _settings = new FileUploadSettings();
            // Kept identical to the settings in UploadCompanyQRCode so the delete reaches the same
            // thumb, preview and main folders.
            _settings.PathPrefix = _currentProfile.Company.Id.ToString() + "/qrCodes/";
            _settings.SubPaths.Add("thumbs/", new UploadConfiguration() { Point = new System.Drawing.Point(130, 0) });
            _settings.SubPaths.Add("previews/", new UploadConfiguration() { Point = new System.Drawing.Point(500, 0) });
            _settings.SubPaths.Add("", new UploadConfiguration() { Point = new System.Drawing.Point(244, 0) });
            _settings.ThumbPath = "thumbs/";


            DeleteFile(_settings, fileName);
        }

        /// <summary>
        /// Only clears the saved path on the bank account with the given id by storing an empty
        /// string; the image files stay in place until DeleteCompanyQRCode removes them.
        /// </summary>
        public void ClearCompanyQRCode(long id)
        {
            //delete company qr code in bank ac for particular cmpId
            _bankAcctLogic.SaveQRCode(id, string.Empty);
        }

        public IList<UploadedFileInfo> UploadCompanyStamp(IEnumerable<HttpFile> files)
        {

            FileUploadSettings _settings = new FileUploadSettings();
            _settings.PathPrefix = _currentProfile.Company.Id.ToString() + "/";
            // Stamps use Point(170, 110) for all three sub paths, unlike logos, which vary it by
            // sub path.
            _settings.SubPaths.Add("thumbs/", new UploadConfiguration() { Point = new System.Drawing.Point(170, 110) });
            _settings.SubPaths.Add("previews/", new UploadConfiguration() { Point = new System.Drawing.Point(170, 110) });
            _settings.SubPaths.Add("", new UploadConfiguration() { Point = new System.Drawing.Point(170, 110) });
            _settings.ThumbPath = "thumbs/";

            return UploadFile(files, _settings);
        }

        public void DeleteCompanyRubberStamp(string fileName)
        {
            FileUploadSettings _settings = new FileUploadSettings();
            // Same settings as UploadCompanyStamp, so the delete targets the same folders.
            _settings.PathPrefix = _currentProfile.Company.Id.ToString() + "/";
            _settings.SubPaths.Add("thumbs/", new UploadConfiguration() { Point = new System.Drawing.Point(170, 110) });
            _settings.SubPaths.Add("previews/", new UploadConfiguration() { Point = new System.Drawing.Point(170, 110) });
            _settings.SubPaths.Add("", new UploadConfiguration() { Point = new System.Drawing.Point(170, 110) });
            _settings.ThumbPath = "thumbs/";


            DeleteFile(_settings, fileName);
        }

        public IList<UploadedFileInfo> UploadSignature(IEnumerable<HttpFile> files)
        {
            FileUploadSettings _settings = new FileUploadSettings();
            // Signatures are stored per user, not per company: user 7 gets "User/7/". There is no
            // "previews/" sub path here.
            _settings.PathPrefix = "User/" + _currentProfile.User.Id.ToString() + "/";
            _settings.SubPaths.Add("thumbs/", new UploadConfiguration() { Point = new System.Drawing.Point(110, 0) });
            _settings.SubPaths.Add("", new UploadConfiguration() { Point = new System.Drawing.Point(350, 75) });
            _settings.ThumbPath = "thumbs/";

            return UploadFile(files, _settings);
        }


        public void DeleteSignature(string fileName)
        {
            FileUploadSettings _settings = new FileUploadSettings();
            // Must mirror UploadSignature, including having no previews folder.
            _settings.PathPrefix = "User/" + _currentProfile.User.Id.ToString() + "/";
            _settings.SubPaths.Add("thumbs/", new UploadConfiguration() { Point = new System.Drawing.Point(110, 0) });
            _settings.SubPaths.Add("", new UploadConfiguration() { Point = new System.Drawing.Point(350, 75) });
            _settings.ThumbPath = "thumbs/";


            DeleteFile(_settings, fileName);
        }


        public IList<UploadedFileInfo> UploadProductThumb(IEnumerable<HttpFile> files)
        {
            FileUploadSettings _settings = new FileUploadSettings();
            // The company id is concatenated directly, so company 42 gets "42/inventory/".
            _settings.PathPrefix = this._currentProfile.Company.Id + "/inventory/";
            _settings.SubPaths.Add("thumbs/", new UploadConfiguration() { Point = new System.Drawing.Point(350, 200) });
            // The hex literals are 500 and 200 in decimal.
            _settings.SubPaths.Add("previews/", new UploadConfiguration() { Point = new System.Drawing.Point(0X1F4, 0XC8) });
            // The main image sub path gets a configuration with no Point set.
            _settings.SubPaths.Add("", new UploadConfiguration() { });
            _settings.ThumbPath = "thumbs/";
            return UploadFile(files, _settings);
        }

        public void DeleteProductThumb(string fileName)
        {
            FileUploadSettings _settings = new FileUploadSettings();
            // Same settings as UploadProductThumb so the delete matches the uploaded folders.
            _settings.PathPrefix = this._currentProfile.Company.Id + "/inventory/";
            _settings.SubPaths.Add("thumbs/", new UploadConfiguration() { Point = new System.Drawing.Point(350, 200) });
            _settings.SubPaths.Add("previews/", new UploadConfiguration() { Point = new System.Drawing.Point(0X1F4, 0XC8) });
            _settings.SubPaths.Add("", new UploadConfiguration() { });
            _settings.ThumbPath = "thumbs/";
            DeleteFile(_settings, fileName);
        }

        /// <summary>
        /// Reads the whole file under the company's inventory prefix into a byte array and wraps it
        /// in a new MemoryStream, which the caller then owns.
        /// </summary>
        public Stream DownloadProductThumb(string fileName)
        {
            var _settings = new FileDownloadSettings();
            _settings.PathPrefix = this._currentProfile.Company.Id + "/inventory/";
            return new System.IO.MemoryStream(FileDownloadHelper.DownloadFileToByteArray(fileName, _settings));
        }

        private void DeleteFile(FileUploadSettings _settings, string fileName)
        {
            FileUploadHelper.DeletFile(_settings, fileName);
        }

        private IList<UploadedFileInfo> UploadFile(IEnumerable<HttpFile> files, FileUploadSettings _settings)
        {
            IList<UploadedFileInfo> _result = new List<UploadedFileInfo>();
            // Each file is uploaded in turn and added to the result in the same order. An empty
            // sequence gives an empty list, and an exception from the helper stops the loop
            // partway.
            foreach (HttpFile _file in files)
            {
                UploadedFileInfo _uploaded = FileUploadHelper.UploadFile(_file.Value, _settings, _file.Name);
                // Both paths get the media folder put in front, so callers receive paths starting
                // at that folder rather than bare helper paths.
                _uploaded.FilePath = _currentProfile.MediaFolder + _uploaded.FilePath;
                _uploaded.ThumbPath = _currentProfile.MediaFolder + _uploaded.ThumbPath;
                _result.Add(_uploaded);
            }
            return _result;
        }
    }
}
