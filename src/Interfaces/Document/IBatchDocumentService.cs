/*
 * Handles document models that pair a TDocumentModel with a MongoDocument. The contract can list a
 * document's items, create or update an item and return the model, and test whether a document is
 * a batch. Both type parameters must be reference types that implement IDocument.
 */
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using MongoDB.Bson;

namespace Dallanix.Logic.Interfaces.Document
{
    public interface
    IBatchDocumentService<TDocumentModel, TManyDocumentModel>
    where TDocumentModel : class, IDocument
    where TManyDocumentModel : class, IDocument
    {
        IList<IDocument> GetDocumentItems(
            IDocumentModel<TDocumentModel, MongoDocument> _document);

        IDocumentModel<TDocumentModel, MongoDocument>
        CreateUpdateDocumentItem(IDocumentModel<TDocumentModel, MongoDocument> _document);

        bool IsBatchDocument(IDocumentModel<TDocumentModel, MongoDocument> _document);
    }
}
