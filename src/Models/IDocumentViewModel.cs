/*
 * Contract for a document list view model holding references in both directions, the current list
 * and query, and building grid data.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.DocumentModels;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    public interface IDocumentViewModel : IBaseAccountingHubModel
    {
        List<DocumentReference> DocumentReferenceToMe { get; set; }
        List<DocumentReference> DocumentReferenceByMe { get; set; }

        DocumentList DocumentList { get; set; }

        /// <summary>
        /// T must be a class implementing IDocument; query, page number and page size are optional
        /// and default to null.
        /// </summary>
        DocumentList GetList<T>(IDocumentDataHandler<T> _handler,
            ModulePermission _allPermission,
            ModulePermission _myPermission,
            DocumentQuery _query = null, int? pageNumber = null, int? pageSize = null) where T : class, IDocument;

        void MakeGridData();

        DocumentQuery CurrentQuery { get; set; }
    }
}
