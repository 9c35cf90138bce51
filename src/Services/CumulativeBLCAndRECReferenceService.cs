/*
 * Builds grid lists that join invoices with the credit notes and debit notes linked to them,
 * always for the company in the current profile. FindReferenceByMeResultBy starts from any
 * document, finds the invoice it references, and refreshes the status fields of that invoice's
 * reference records from the credit and debit note stores. FindReferenceResultBy starts from
 * invoice ids, adds their non-void, non-deleted credit and debit notes, and flags invoices
 * combined into a blank combine or subscription-fee document as batch documents. Both end in
 * _buildDocumentReferenceResultList, which orders the documents, attaches each one's Mongo JSON
 * and turns it into a grid record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Interface;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using MongoDB.Bson;

namespace Dallanix.Logic.Services
{
    public class CumulativeBLCAndRECReferenceService : ICumulativeBLCAndRECReferenceService
    {
        /// <summary>
        /// Injected handlers and services; the class keeps no other state, so each call reads
        /// everything fresh from them.
        /// </summary>
        private ICurrentProfile _currentProfile;
        private IDataHandler<DocumentReference> _documentReferenceHandler;
        private IDataHandler<Invoice> _invoiceDataHandler;
        private IDataHandler<CreditNote> _creditNoteDataHandler;
        private IDataHandler<DebitNote> _debitNoteDataHandler;
        private IMongoDataHandler<MongoDocument, IMongoDBContext> _mongoHandler;
        protected IDocumentReferenceService _documentReferenceService;

        public CumulativeBLCAndRECReferenceService(
            ICurrentProfile currentProfile,
            IDataHandler<DocumentReference> documentReferenceHandler,
            IDataHandler<Invoice> invoiceDataHandler,
            IDataHandler<CreditNote> creditNoteDataHandler,
            IDataHandler<DebitNote> debitNoteDataHandler,
            IDocumentReferenceService documentReferenceService,
            IMongoDataHandler<MongoDocument, IMongoDBContext> mongoHandler
            )
        {
            _currentProfile = currentProfile;
            _documentReferenceHandler = documentReferenceHandler;
            _mongoHandler = mongoHandler;
            _invoiceDataHandler = invoiceDataHandler;
            _creditNoteDataHandler = creditNoteDataHandler;
            _debitNoteDataHandler = debitNoteDataHandler;
            _documentReferenceService = documentReferenceService;
        }

        /// <summary>
        /// Returns an empty result when the document points at no live invoice of the current
        /// company; otherwise returns one invoice row, built with the invoice's references whose
        /// note statuses have been refreshed.
        /// </summary>
        public virtual IDocumentListResult FindReferenceByMeResultBy(IDocument documentObject)
		{
            DocumentListResult documentListResult = new DocumentListResult();

			// Reads references from this document to invoices; each ReferenceId is then used below
			// as an invoice Id.
			var findRefs = _documentReferenceService.GetDocs(new long[1] { documentObject.Id }, documentObject.GetDocumentType(), DocumentTypes.Invoice, false);
            var refId = findRefs.Select(r => r.ReferenceId).ToList();

            IDocument document = null;

            // Find yields a single invoice, so if refId lists several invoices only one of them
            // becomes the row.
            document = _invoiceDataHandler.Find(c => c.CompanyId == _currentProfile.Company.Id &&
                                                     refId.Contains(c.Id) &&
                                                     !c.IsDelete);

            List<DocumentTypes> docTypes = new List<DocumentTypes>();
            docTypes.Add(DocumentTypes.Invoice);

            // Fetched before the null check, so this query runs even when no invoice is found.
            var references = _documentReferenceService.GetRefDocs(refId.ToArray(), DocumentTypes.Invoice).ToList();


            if (document == null)
            {
                return documentListResult;
            }

            // Updates the reference records in place, so the grid shows each note's current
            // status; a reference whose note is not found keeps its stored status, and other
            // document types are left as they are.
            references.ForEach((rDocument) =>
            {
                switch (rDocument.DocumentType)
                {
                    case DocumentTypes.CreditNote:
                        var creditNote = _creditNoteDataHandler.Find(c => c.Id == rDocument.DocumentId);
                        if (creditNote != null)
                        {
                            rDocument.DocumentStatus = creditNote.StatusInt;
                            rDocument.DocumentStatusString = creditNote.Status.ToString();
                        }
                        break;
                    case DocumentTypes.DebitNote:
                        var debitNote = _debitNoteDataHandler.Find(c => c.Id == rDocument.DocumentId);
                        if (debitNote != null)
                        {
                            rDocument.DocumentStatus = debitNote.StatusInt;
                            rDocument.DocumentStatusString = debitNote.Status.ToString();
                        }
                        break;
                }
            });
            List<IDocument> iDocument = new List<IDocument>();
            iDocument.Add(document);

            if (iDocument.Count() > 0)
            {
                return _buildDocumentReferenceResultList(iDocument, references);
            }

            return documentListResult;
        }

        /// <summary>
        /// Runs the whole lookup synchronously on the calling thread and wraps the finished result
        /// in a completed task.
        /// </summary>
        public Task<IDocumentListResult> FindReferenceResultByAsync(List<long> ids)
        {
            return Task.FromResult(FindReferenceResultBy(ids));
        }

        /// <summary>
        /// Builds rows for the requested invoices plus their credit and debit notes, then marks
        /// each invoice row with IsBatchDocument.
        /// </summary>
        public virtual IDocumentListResult FindReferenceResultBy(List<long> documentIds)
        {
            DocumentListResult documentListResult = new DocumentListResult();

            // Ids of other companies' invoices or of deleted invoices are dropped without error.
            List<Invoice> documents = _invoiceDataHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id &&
                                                                        documentIds.Contains(c.Id) &&
                                                                        !c.IsDelete).ToList();

            // Only surviving invoice ids are used, so references of filtered-out invoices are
            // never loaded.
            var ids = documents.Select(s => s.Id).ToArray();

            // This list both filters the reference query and drives the loop below; a type added
            // here without a matching switch case reaches the default branch and throws.
            List<DocumentTypes> references = new List<DocumentTypes>()
            {
                DocumentTypes.CreditNote,
                DocumentTypes.DebitNote
            };

            // Loads the references that credit or debit notes hold to these invoices; the full
            // list is later passed to every grid row.
            var allReferences = _documentReferenceService.GetRefDocs(ids, DocumentTypes.Invoice, references.ToArray()).ToList();

            List<IDocument> iDocument = new List<IDocument>();
            iDocument.AddRange(documents.Select(s => s).ToList());

            references.ForEach((docType) =>
            {
                var refernces = allReferences.Where(c => c.DocumentType == docType).ToList();
                // DocumentId on each reference is the id of the note, used below to load the notes
                // themselves.
                var rId = refernces.Select(s => s.DocumentId).ToList();

                if (refernces.Count() > 0)
                {
                    switch (docType)
                    {
                        case DocumentTypes.CreditNote:
                            // Void or deleted credit notes get no row, although their references
                            // stay in allReferences.
                            var creditNote = _creditNoteDataHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id &&
                                                                                  rId.Contains(c.Id) &&
                                                                                  !c.IsDelete &&
                                                                                  c.Status != CreditNoteStatus.Void).ToList();
                            if (creditNote.Count() > 0)
                            {
                                iDocument.AddRange(creditNote.Select(s => s).ToList());
                            }
                            break;
                        case DocumentTypes.DebitNote:
                            var debitNote = _debitNoteDataHandler.FindList(c => c.CompanyId == _currentProfile.Company.Id &&
                                                                                 rId.Contains(c.Id) &&
                                                                                 !c.IsDelete &&
                                                                                 c.Status != DebitNoteStatus.Void).ToList();
                            if (debitNote.Count() > 0)
                            {
                                iDocument.AddRange(debitNote.Select(s => s).ToList());
                            }
                            break;
                        default:
                            throw new Exception("This document type is not supported.");
                    }
                }
            });

            // Nothing was found when the list is empty, and the empty result is returned.
            if (iDocument.Count() > 0)
            {
                documentListResult = (DocumentListResult)_buildDocumentReferenceResultList(iDocument, allReferences);

                // Only invoice rows can be batch members, so only their RecordIds are checked.
                var rdocumentIds = documentListResult.List.Where(c => c.DocumentType == DocumentTypes.Invoice).Select(s => s.RecordId).ToArray();

                if (rdocumentIds.Count() > 0)
                {
                    DocumentTypes[] excludeDocType = { DocumentTypes.BlankCombineDocument, DocumentTypes.ReceiveSubscriptionFee };
                    DocumentReferenceTypes[] referenceTypes = { DocumentReferenceTypes.IsCombind };
                    // Loads IsCombind references from blank combine or subscription-fee documents
                    // to these invoices.
                    var refCumulatives = _documentReferenceService.GetRefDocs(rdocumentIds, DocumentTypes.Invoice, excludeDocType, referenceTypes).ToList();

                        documentListResult.List.Where(c => c.DocumentType == DocumentTypes.Invoice).ToList().ForEach(doc => {
                            // For example, invoice row with RecordId 42 and a reference with
                            // ReferenceId 42, ReferenceDocumentType Invoice, DocumentType
                            // BlankCombineDocument and Type IsCombind gives true; an invoice
                            // without such a reference gives false.
                            var isCumulative = refCumulatives.Where(c => c.ReferenceId == doc.RecordId && c.ReferenceDocumentType == DocumentTypes.Invoice && (c.DocumentType == DocumentTypes.BlankCombineDocument || c.DocumentType == DocumentTypes.ReceiveSubscriptionFee) && c.Type == DocumentReferenceTypes.IsCombind).Count() > 0;

                            doc.IsBatchDocument = isCumulative;
                        });
                }
            }

            return documentListResult;                       
        }

        /// <summary>
        /// Shared by both lookups: sorts the documents, loads their Mongo documents in one query
        /// and converts each into a grid record using the given references.
        /// </summary>
        protected IDocumentListResult _buildDocumentReferenceResultList(List<IDocument> iDocument,
            List<DocumentReference> references)
        {
            DocumentListResult documentListResult = new DocumentListResult();

            // Order is invoices, then debit notes, then credit notes, then any other type, and
            // within a type by serial number prefix; for example credit note A, invoice B and
            // debit note C come out as B, C, A.
            iDocument = iDocument.OrderBy(o => o.GetDocumentType() == DocumentTypes.Invoice ? 0 :
                                              o.GetDocumentType() == DocumentTypes.DebitNote ? 1 :
                                              o.GetDocumentType() == DocumentTypes.CreditNote ? 2 : 3).
                            ThenBy(o => o.DocumentSerialNoPrefix).ToList();

            Dallanix.Data.Models.DocumentModels.DocumentList documentList =
                new Dallanix.Data.Models.DocumentModels.DocumentList();
            // All documents go on one page, so Total equals the row count and CurrentPage is
            // always 1.
            documentList.Total = iDocument.Count();
            documentList.CurrentPage = 1;
            List<Data.Models.DocumentModels.DocumentModel<IDocument, IMongoDocument>> docList = new List<Data.Models.DocumentModels.DocumentModel<IDocument, IMongoDocument>>();
            docList.AddRange(iDocument.Select((a) => new Data.Models.DocumentModels.DocumentModel<IDocument, IMongoDocument>
            {
                Current = a,
            }));
            documentList.List = docList;

            // Each DocumentId must be a 24-character hex string, or the ObjectId constructor
            // throws.
            var mids = documentList.List.Select((d) => new ObjectId(d.Current.DocumentId)).ToList();
            var _mongoList = _mongoHandler.FindDocuments(mids);
            documentList.List.ToList().ForEach((doc) =>
            {
                // Matches by string form of the Mongo id; a document with no Mongo match keeps
                // CurrentJson unset rather than failing.
                var match = _mongoList.Where(m => m.Id.ToString() == doc.Current.DocumentId).FirstOrDefault();
                if (match != null)
                {
                    doc.CurrentJson = _mongoList.Where(m => m.Id.ToString() == doc.Current.DocumentId).First();
                }
            });

            documentListResult.CurrentPage = documentList.CurrentPage;
            documentListResult.Total = documentList.Total;
            documentListResult.TotalValue = documentList.TotalValue;
            // Only references and the profile carry data into ToGridRecord; the other collections
            // are passed empty, and emptyReference is used for two arguments.
            List<DocumentReference> emptyReference = new List<DocumentReference>();
            List<PartialReference> emptyPartailReference = new List<PartialReference>();
            List<long> emptyId = new List<long>();
            List<Bank> emptyBank = new List<Bank>();
            List<BankAccount> emptyBankAccounts = new List<BankAccount>();

            // Every row receives the same full references list, so each grid record can pick out
            // the entries that concern it.
            documentListResult.List = documentList.List.Select(s => s.ToGridRecord(
                                                                references,
                                                                emptyReference,
                                                                emptyBank,
                                                                emptyBankAccounts,
                                                                emptyId,
                                                                _currentProfile,
                                                                emptyReference,
                                                                emptyPartailReference
                                                                )).ToList();

            return documentListResult;
        }
    }
}
