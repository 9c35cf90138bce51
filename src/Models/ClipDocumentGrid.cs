using Dallanix.Data;
using System;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Represent Clip Document Object 
    /// </summary>
    public class ClipDocumentGrid
    {
        /// <summary>
        /// Document Id .Concatenate docscom
        /// </summary>
        public string DocumentId { get; set; }
        /// <summary>
        /// Customer Name.
        /// </summary>
        public string Customer { get; set; }
        /// <summary>
        /// Document Date.
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// Total Summary.
        /// </summary>
        public decimal Value { get; set; }
        /// <summary>
        /// Text Status localization.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Project Name.
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// Contact EMail.
        /// </summary>
        public string ClientEmail { get; set; }
        /// <summary>
        /// Document Type Text Value.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Mongo DB id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// Document Serial value "SI-123".
        /// </summary>
        public string DocumentSerial { get; set; }
        /// <summary>
        /// Document Type value.
        /// </summary>
        public DocumentTypes DocumentType { get; set; }
    }
}
