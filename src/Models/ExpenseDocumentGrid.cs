using Dallanix.Data;
using MongoDB.Bson;
using System;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Represent Expense Document Object
    /// </summary>
    public class ExpenseDocumentGrid
    {
        /// <summary>
        /// Document Id CN-13
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// Contact Name.
        /// </summary>
        public string Vendor { get; set; }
        /// <summary>
        /// Document Date.
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// Total Summary .
        /// </summary>
        public decimal Value { get; set; }
        /// <summary>
        /// Text Localization Status.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Project Name.
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// Vendor  Email.
        /// </summary>
        public string VendorEmail { get; set; }
        /// <summary>
        /// Document Type Text.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Mongo DB id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// Document Serial EXP-3.
        /// </summary>
        public string DocumentSerial { get; set; }
        /// <summary>
        /// Document Type Value.
        /// </summary>
        public DocumentTypes DocumentType { get; set; }
    }
}
