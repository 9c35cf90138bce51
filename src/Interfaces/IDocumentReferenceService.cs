/*
 * Declares reads and writes of DocumentReference links between documents. It covers adding links
 * of a given DocumentReferenceTypes, deleting by documents or by links, and many GetRefDocs and
 * GetDocs overloads that filter by ids, document types and reference types. Other methods cover
 * partial references, payment totals, linked SupplierInvoice and BatchTaxFiling lists, building
 * references from key strings, and dashboard queries.
 */
using Dallanix.Data;
using Dallanix.Data.Interfaces;
using Dallanix.Logic.Logics.Documents;
using System.Collections.Generic;

namespace Dallanix.Logic.Interfaces
{
    public interface IDocumentReferenceService
    {
        /// <summary>
        /// Both Delete overloads take params arrays, so items can be passed directly. IDocument
        /// arguments select this overload and DocumentReference arguments select the next.
        /// </summary>
        bool Delete(params IDocument[] items);

        bool Delete(params DocumentReference[] _items);

        bool Add(IDocument item, List<DocumentReference> documentReferences, DocumentReferenceTypes documentReferenceType);

        /// <summary>
        /// This overload takes the document's id, serial and type separately instead of an
        /// IDocument.
        /// </summary>
        bool Add(long itemId, string documentSerial, DocumentTypes documentType, List<DocumentReference> documentReferences, DocumentReferenceTypes documentReferenceType);

        /// <summary>
        /// The GetRefDocs overloads filter by referenceIds and refDocumentType, then optionally by
        /// one or more document types and reference types. Only the overload with a single document
        /// type and reference types exposes isCache, which defaults to false.
        /// </summary>
        IList<DocumentReference> GetRefDocs(long[] referenceIds, DocumentTypes refDocumentType);

        IList<DocumentReference> GetRefDocs(long[] referenceIds, DocumentTypes refDocumentType, DocumentTypes documentType);

        IList<DocumentReference> GetRefDocs(long[] referenceIds, DocumentTypes refDocumentType, DocumentTypes[] documentTypes);

        IList<DocumentReference> GetRefDocs(long[] referenceIds, DocumentTypes refDocumentType, DocumentTypes documentType, DocumentReferenceTypes[] documentReferenceTypes, bool isCache = false);

        IList<DocumentReference> GetRefDocs(long[] referenceIds, DocumentTypes refDocumentType, DocumentTypes[] documentTypes, DocumentReferenceTypes[] documentReferenceTypes);

        /// <summary>
        /// GetDocs filters from the other side, by documentIds and documentType. Here isCache
        /// appears only on the overload that takes a single refDocumentType and no reference types.
        /// </summary>
        IList<DocumentReference> GetDocs(long[] documentIds, DocumentTypes documentType);

        IList<DocumentReference> GetDocs(long[] documentIds, DocumentTypes documentType, DocumentTypes refDocumentType, bool isCache = false);

        IList<DocumentReference> GetDocs(long[] documentIds, DocumentTypes documentType, DocumentTypes[] refDocumentTypes);

        IList<DocumentReference> GetDocs(long[] documentIds, DocumentTypes documentType, DocumentTypes refDocumentType, DocumentReferenceTypes[] documentReferenceTypes);

        IList<DocumentReference> GetDocs(long[] documentIds, DocumentTypes documentType, DocumentTypes[] refDocumentTypes, DocumentReferenceTypes[] documentReferenceTypes);

        IList<DocumentReference> GetReferringToMe(IDocument item);

        IList<DocumentReference> GetReferringToMeAll(IDocument item);

        IList<DocumentReference> GetReferringByMe(IDocument item);

        List<DocumentReference> GetReferringByMeWithStatus(List<DocumentReference> docRefByMe, IDocumentList _documentListModel, DocumentTypes _documentType);

        List<DocumentReference> GetReferringToMeWithStatus(List<DocumentReference> docRefByMe, IDocumentList _documentListModel, DocumentTypes _documentType);

        /// <summary>
        /// Takes lists rather than arrays, and isCache defaults to false.
        /// </summary>
        IList<DocumentReference> GetReferring(List<long> refDocumentIds, DocumentTypes documentType, DocumentTypes referenceDocumentType, List<DocumentReferenceTypes> types, bool isCache = false);

        /// <summary>
        /// The links whose referring document type is one of documentTypes, with the statuses of
        /// the documents on both sides filled in.
        /// </summary>
        List<DocumentReference> GetReferring(List<DocumentReference> references, IDocumentList _documentListModel, DocumentTypes _documentType, List<DocumentTypes> documentTypes);

        /// <summary>
        /// The links pointing at the listed billing notes, with the statuses of the payments made
        /// on them filled in.
        /// </summary>
        List<DocumentReference> GetPaymentReferring(List<DocumentReference> docRefToMe, IDocumentList _documentListModel);

        /// <summary>
        /// The amount paid through the given payment links.
        /// </summary>
        decimal GetTotalPaymentAmount(IDocumentList _documentListModel, List<DocumentReference> paymentReferings);

        IList<DocumentReference> GetPartialReferring(long referenceId, DocumentTypes referenceDocumentType);

        IList<DocumentReference> GetBatchPartialReferring(long referenceId, DocumentTypes referenceDocumentType);

        decimal GetPartialTotalPaid(IList<DocumentReference> docRefToMe);

        decimal GetBatchPartialTotalPaid(List<DocumentReference> docRefToMe, IDocument @ref);

        List<SupplierInvoice> GetSupplierInvoicesRefToMe(long[] documentIds, DocumentTypes documentType);

        List<BatchTaxFiling> GetBatchTaxFilingRefToMe(long[] batchTaxFilingIds);

        /// <summary>
        /// Both Convert methods build a DocumentReference from a key string.
        /// </summary>
        DocumentReference ConvertRefToMeKey(string key);

        DocumentReference ConvertRefByMeKey(string key);

        /// <summary>
        /// The dashboard variants take the ids as a List or an array and can filter by several
        /// document types and reference types in one call.
        /// </summary>
        IList<DocumentReference> GetRefDocsForDashboard(List<long> refDocumentIds, DocumentTypes refDocumentType, List<DocumentTypes> documentTypes, List<DocumentReferenceTypes> documentReferenceTypes);

        IList<DocumentReference> GetDocsForDashboard(long[] documentIds, DocumentTypes documentType, DocumentTypes[] refDocumentTypes, DocumentReferenceTypes[] documentReferenceTypes);
    }
}
