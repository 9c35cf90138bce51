using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Default Result for Document List APIs.
    /// </summary>
    public class DocumentListResult : IDocumentListResult
    {
        /// <summary>
        /// Default type of CurrentPage is 1.
        /// </summary>
        public DocumentListResult()
        {
            // Callers that never set a page still report page 1, so paging on the first result set
            // works without any extra assignment.
            CurrentPage = 1;
        }

        /// <summary>
        /// Full list as IEnumerable.
        /// </summary>
        public IEnumerable<IDocumentResult> List { get; set; }
        /// <summary>
        ///total from searching condition.
        /// </summary>
        public int Total { get; set; }
        /// <summary>
        /// CurrentPage is data's current page  that include in List
        /// </summary>
        public int CurrentPage { get; set; }
        /// <summary>
        /// TOtal Summary Curreny 
        /// </summary>
        public decimal TotalValue { get; set; }
        /// <summary>
        /// Total Without Vat
        /// </summary>
        public decimal TotalNonVatValue { get; set; }
        /// <summary>
        /// Total Vat Value
        /// </summary>
        public decimal TotalVatValue { get; set; }

        /// <summary>
        /// Is Get Data From DB.
        /// </summary>
        public bool IsDB { get; set; }
        /// <summary>
        /// Give signal to client show Load More Button.
        /// </summary>
        public bool IsShowLoadMore { get; set; }
    }

    /// <summary>
    /// The new List hides the base List instead of overriding it. A value set through this type is
    /// not seen through DocumentListResult or IDocumentListResult, and the reverse also holds.
    /// </summary>
    public class PayableDocumentListResult : DocumentListResult
    {
        public new IEnumerable<PayableDocumentResult> List { get; set; }
    }

    /// <summary>
    /// The new List hides the base List. Code that reads the result as DocumentListResult or
    /// IDocumentListResult sees the base List, not this one.
    /// </summary>
    public class SimpleDocumentListResult : DocumentListResult
    {
        public new IEnumerable<DocumentResult> List { get; set; }
    }
}
