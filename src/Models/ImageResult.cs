/*
 * Builds the full, preview and thumbnail image URLs from a media folder, a prefix and a file name.
 * The parameterless constructor leaves every field empty.
 */
namespace Dallanix.Logic.Models
{
    public class ImageResult
    {
        public ImageResult()
        {

        }

        public ImageResult(string mediaFolder, string prefix, string fileName)
        {
            FileName = fileName;
            // With mediaFolder "m/", prefix "p" and fileName "a.jpg", URL becomes
            // "m/p/images/a.jpg". No separator is added between the folder and the prefix. When
            // fileName is null or empty, all three URLs stay null.
            if (!string.IsNullOrEmpty(FileName))
            {
                URL = mediaFolder + prefix + "/images/" + FileName;
                PreviewURL = mediaFolder + prefix + "/images/previews/" + FileName;
                ThumbURL = mediaFolder + prefix + "/images/thumbs/" + FileName;
            }
        }
        public long CompanyId { get; set; }
        public string FileName { get; set; }
        public string URL { get; set; }
        public string PreviewURL { get; set; }
        public string ThumbURL { get; set; }
    }
}
