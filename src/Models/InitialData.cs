/*
 * Request shape for document lists. It holds sort, paging, filter and search options, and a date
 * range given as range, month and year, or as start and end date strings. It also holds lists of
 * document type and id pairs to ignore, include or mark as selected.
 */
using Dallanix.Logic.Exceptions;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    public class PostDocumentRequest
    {
        public long Id { get; set; }
        public string SortBy { get; set; }
        /// <summary>
        /// The paging and date fields are nullable, so a missing value can be told apart from zero.
        /// </summary>
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }
        public string Filter { get; set; }
        public string SearchString { get; set; }
        public string CustomDocumentModels { get; set; }
        public int? Range { get; set; }
        public int? Month { get; set; }
        public int? Year { get; set; }
        /// <summary>
        /// The start and end dates arrive as strings, not DateTime values.
        /// </summary>
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public List<DocumentTypeAndId> IgnoreDocuments { get; set; }
        public List<DocumentTypeAndId> IncludeDocuments { get; set; }
        public List<DocumentTypeAndId> Selected { get; set; }
    }

    /// <summary>
    /// Identifies one document by its type and id, since an id alone can repeat across types.
    /// </summary>
    public class DocumentTypeAndId
    {
        public DocumentTypes DocumentType { get; set; }
        public long Id { get; set; }
    }
}
