using System.Web;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Document Share Link Recieve for initial Document Share.
    /// </summary>
    public class DocumentShareLinkModel
    {
        /// <summary>
        /// temp file name.
        /// </summary>
        public string tempFileName { get; set; }
        /// <summary>
        /// key.
        /// </summary>
        public string hashKey { get; set; }
        /// <summary>
        /// file name.
        /// </summary>
        public string fileName { get; set; }
    }
}
