using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Adapters
{

    /// <summary>
    /// Applies the inventory effect of a document.
    /// </summary>
    public interface IInventoryAdapter
    {
        /// <summary>
        /// The mode tells whether the document is being created, updated or deleted.
        /// </summary>
        void ProcessInventory(CreateUpdateMode _mode,
                                 IDocumentModel<IDocument, MongoDocument> _document,
                                InventoryType _type);
    }

}
