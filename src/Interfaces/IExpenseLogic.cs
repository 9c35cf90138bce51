/*
 * Declares expense operations: listing ExpenseList items by category id and query, enqueuing
 * messages, and creating or updating through an IDocumentModel of ExpenseList and MongoDocument.
 * CreateUpdateWithoutHandleFixedAsset takes exactly the same arguments as CreateUpdate.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Interfaces.Document;
using System.Collections.Generic;

namespace Dallanix.Logic.Interfaces
{
    public interface IExpenseLogic
    {
        IList<ExpenseList> FindByCategoryId(long categoryId, DocumentQuery _searchQuery);

        IDocumentResult EnqueueMessage(long documentId, MessageMode messageMode, DocumentTypes docType, bool isRef = false);

        bool CreateUpdate(CreateUpdateMode _mode, IDocumentModel<ExpenseList, MongoDocument> _document, bool updateElasticSearch = true);

        bool CreateUpdateWithoutHandleFixedAsset(CreateUpdateMode _mode, IDocumentModel<ExpenseList, MongoDocument> _document, bool updateElasticSearch = true);
    }
}
