/*
 * Rebuilds the storage path of a file saved by FileUploadHelper from its name alone and returns
 * the file's bytes.
 */
using System.IO;

namespace Core.Util
{
    /// <summary>Reads files that FileUploadHelper stored under the media folder.</summary>
    public static class FileDownloadHelper
    {
        public class FileDownloadSettings
        {
            public string PathPrefix { get; set; }
            public string CompanyName { get; set; }
        }

        public static byte[] DownloadFileToByteArray(string fileName, FileDownloadSettings settings, string originalName = null)
        {
            // The type folder comes from the extension, so "a.pdf" with prefix "42/" is read from
            // {MediaFolder}42/pdfs/a.pdf. No sub path is added, so the file must sit in the type
            // folder itself.
            var path = FileUploadHelper.MediaFolder + (settings.PathPrefix ?? string.Empty)
                + FileUploadHelper.GetTypeFolder(FileUploadHelper.getMediaType(fileName)) + fileName;
            return File.ReadAllBytes(path);
        }
    }
}
