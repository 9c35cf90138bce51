/*
 * Decides whether a document is a batch document from its references, loads the documents those
 * references point to, and resets a document's product items and references. IsBatchDocument reads
 * only the reference list. GetDocumentItems turns each reference id into a lookup through the
 * handler, limited to the current profile's company. CreateUpdateDocumentItem runs that lookup
 * before it clears the references it depends on, then returns the same model it was given.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using System.Collections.Generic;
using System.Linq;


namespace Dallanix.Logic.Logics.Documents.BatchDocuments
{
	/// <inheritdoc cref="IBatchDocumentService{TDocument, TManyDocument}" />
	/// <summary>
	///This class is used for document service.
	///This class container common functions for a document service for all documents.
	/// </summary>
	/// <typeparam name="TDocument">Data models that extend IDocument.</typeparam>
	/// <typeparam name="TManyDocument">Data models that extend IDocument.</typeparam>
	/// <seealso cref="Dallanix.Logic.Interfaces.Document.IBatchDocumentService&lt;TDocument, TManyDocument>" />
	public class BatchDocumentService<TDocument, TManyDocument> : IBatchDocumentService<TDocument, TManyDocument>
		where TDocument : class, IDocument
		where TManyDocument : class, IDocument
	{
		protected ICurrentProfile _currentProfile;
		protected IDataHandler<TManyDocument> _documentHandler;
		protected IDocumentReferenceService _documentReferenceService;


		public BatchDocumentService(
			ICurrentProfile currentProfile,
			IDataHandler<TManyDocument> documentHandler,
			IDocumentReferenceService documentReferenceService
			)
		{
			_currentProfile = currentProfile;
			_documentHandler = documentHandler;
			_documentReferenceService = documentReferenceService;
		}


		public bool IsBatchDocument(IDocumentModel<TDocument, Data.Models.Mongo.MongoDocument> _document)
		{

			// A missing reference list counts as empty, so the method then returns false.
			var documentReferences = _document.Current.DocumentReferences ?? new List<DocumentReference>();

			var isBatchDocument = documentReferences
				.Where(c => c.Type == DocumentReferenceTypes.DocumentItem)
				.FirstOrDefault() != null;

			var isCreateFromSales = documentReferences
				.Where(c => c.Type == DocumentReferenceTypes.DocumentAffect)
				.FirstOrDefault() != null;

			// One DocumentItem reference and no DocumentAffect reference gives true; adding a
			// DocumentAffect reference makes it false.
			return (isBatchDocument && !isCreateFromSales);
		}

		public IList<IDocument> GetDocumentItems(IDocumentModel<TDocument, Data.Models.Mongo.MongoDocument> _document)
		{
			// Ids come from references of every type, not only DocumentItem ones.
			var ids = _document.Current.DocumentReferences.Select(s => s.ReferenceId).ToList();
			// Only documents of the current company that are not flagged deleted are returned,
			// each cast to IDocument.
			return (_documentHandler
				.FindList(c => ids.Contains(c.Id) && c.CompanyId == _currentProfile.Company.Id && !c.IsDelete)
				.Cast<IDocument>()
				.ToList());
		}

		public IDocumentModel<TDocument, Data.Models.Mongo.MongoDocument> CreateUpdateDocumentItem(IDocumentModel<TDocument, Data.Models.Mongo.MongoDocument> _document)
		{
			// The lookup has to run before the references are replaced below, because it reads
			// their ids.
			var DocumentItems = GetDocumentItems(_document).ToList();

			// The passed model is changed in place, and both lists become new empty lists.
			_document.CurrentJson.ProductItems = new List<Data.Models.Mongo.ProductItem>();
			_document.Current.DocumentReferences = new List<DocumentReference>();

			return _document;
		}
	}
}
