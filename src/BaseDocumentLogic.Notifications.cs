/*
 * Pushes document changes to the current company's connected clients through the web socket queue,
 * and returns the reloaded document. Both EnqueueMessage overloads reload the affected document
 * through _getDocumentList, which builds a one-row query for a given id and type. Each then
 * serializes the result to camel-case JSON, Base64-encodes its UTF-8 bytes and enqueues that
 * payload twice, under the DataChanged and DataChangedAll tags. The id-based overload also sends a
 * bare id-and-type payload for deletes. After the main document, it also re-sends each document
 * linked through the partial, referenced-to-me and referenced-by-me lists. Exceptions in either
 * overload are logged and not rethrown, and each returns the first reloaded row or null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dallanix.Data;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.Models;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Dallanix.Data.Extensions;
using Elastic.Apm.Api;

namespace Dallanix.Logic
{
    public abstract partial class BaseDocumentLogic<T, TJson> 
        where T : class, IDocument
        where TJson : class, IMongoDocument, new()
    {
        /// <summary>
        /// Loads at most one document of the given type by id and returns FindResultBy's result.
        /// The switch picks one entity set on the shared context and narrows it to the id. The
        /// query object is then set to page 1 of size 1, sorted by Id descending, and given an Id
        /// equality filter when the id isn't 0. isPartialQT is passed unchanged to FindResultBy,
        /// which runs the query.
        /// </summary>
        private IDocumentListResult _getDocumentList(long documentId, DocumentTypes docType, bool isPartialQT = false)
        {
            var query = new Data.Handlers.Documents.DocumentQuery();
            // The data handler's context is cast to InvoicingEntities so the typed entity sets can
            // be reached; a context of any other type makes this cast throw InvalidCastException.
            var entities = (InvoicingEntities)_documentDataHandler.Context();
            IQueryable<IDocument> docquery = null;
            // docType alone decides which entity set is queried, so an id from one type is never
            // looked up in another type's table here.
            switch (docType)
            {
                // Each case only composes an IQueryable filtered on Id; as with any LINQ query
                // over IQueryable, nothing is read until FindResultBy enumerates it.
                case DocumentTypes.Quotation:
                    docquery = entities.Quotation.Where(c => c.Id == documentId);
                    break;
                case DocumentTypes.BillingNote:
                    docquery = entities.BillingNote.Where(c => c.Id == documentId);
                    break;
                case DocumentTypes.Invoice:
                    docquery = entities.Invoice.Where(c => c.Id == documentId);
                    break;
                case DocumentTypes.CashInvoice:
                    docquery = entities.CashInvoice.Where(c => c.Id == documentId);
                    break;
                case DocumentTypes.CreditNote:
                    docquery = entities.CreditNote.Where(c => c.Id == documentId);
                    break;
                case DocumentTypes.DebitNote:
                    docquery = entities.DebitNote.Where(c => c.Id == documentId);
                    break;
                case DocumentTypes.Receipt:
                    docquery = entities.Receipt.Where(c => c.Id == documentId);
                    break;
                case DocumentTypes.Purchase:
                    docquery = entities.Purchase.Where(c => c.Id == documentId);
                    break;
                case DocumentTypes.PurchaseOrder:
                    docquery = entities.PurchaseOrder.Where(c => c.Id == documentId);
                    break;
                // Any type not listed, such as WithholdingTax or WithholdingTaxPaymentVoucher,
                // lands here and leaves docquery null, and that null is handed on to Filter and
                // FindResultBy.
                default:
                    break;
            }

            // Filter is called with the query object before paging, sorting and the Id filter are
            // set on it below.
            Data.Handlers.Documents.SimpleQueryExtensions.Filter(query, docquery);
            // A page size of one on the first page means the result list holds at most one row,
            // which is why the callers here read only its first element.
            query.PageSize = 1;
            query.CurrentPage = 1;
            // Sorting by Id descending makes that single row the highest Id if the filters ever
            // leave more than one match.
            query.SortBy = new List<SortOptions> { new SortOptions { name = "Id", sortOrder = OrderBy.Descending } };

            // A zero id adds no column filter, leaving only the entity-set query to narrow rows.
            // For documentId 125 the filter is column Id, value "125", operator Equals.
            if (documentId != 0)
            {
                query.Filter = new List<FilterOptions>
                {
                    new FilterOptions
                    {
                        ColumnName = "Id",
                        ColumnValue = documentId.ToString(),
                        ColumnPredicateOperator = PredicateOperator.Equals
                    }
                };
            }

            // The trailing false is a fixed argument; callers below check both the returned object
            // and its List for null before reading a row.
            return this.FindResultBy(query, docquery, isPartialQT, false);
        }

        public IDocumentResult EnqueueMessage(long documentId, MessageMode messageMode, DocumentTypes docType, bool isRef = false)
        {
            // The span covers the whole method and is stopped after the try/catch, so it ends on
            // the normal path and on the caught-exception path alike.
            var span = ApmHelper.GetSpan("BaseDocumentLogic:EnqueueMessage");
            string responseString = null;
            IDocumentListResult responseObject = null;
            // One settings object serves every payload of this call, the main document and all
            // related documents. Camel-case naming turns a property such as DocumentId into
            // documentId, and members missing from the target type are ignored.
            JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize
            };

            try
            {
                // Delete skips the lookup entirely: responseObject stays null, so this path sends
                // only the id and type and returns null.
                if (messageMode == MessageMode.Delete)
                {
                    // The anonymous type yields camel-case keys, so documentId 57 produces a JSON
                    // object whose documentId is 57 and whose docType is written as Json.NET
                    // renders that enum.
                    responseString = JsonConvert.SerializeObject(new { documentId, docType }, _jsonSerializerSettings);
                    // Every payload in this file is UTF-8 JSON wrapped as Base64 text, so a
                    // receiver must Base64-decode and then parse the JSON.
                    var data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
          
                    // Each change is queued twice with the identical payload, once under
                    // DataChanged and once under DataChangedAll, both routed by CompanyId to the
                    // current profile's company id.
                    _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                    _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                }
                else
                {
                    // An id of 0 or below skips the lookup, leaving responseObject null, so
                    // nothing is sent and null is returned.
                    if (documentId > 0)
                    {
                        // Without isRef the one-argument lookup is used and docType plays no part
                        // in finding the row.
                        if (!isRef)
                        {
                            responseObject = _getDocumentList(documentId);
                        }
                        else
                        {
                            // With isRef the typed lookup picks the entity set from docType; the
                            // row must be of a type _getDocumentList lists, or docquery is null.
                            responseObject = _getDocumentList(documentId, docType, false);
                        }
                    }

                    // A null result or a null List sends nothing and falls through to the return
                    // logic.
                    if (responseObject != null && responseObject.List != null)
                    {
                        // docType picks the result class the first row is cast to. The three cases
                        // otherwise run the same sequence: send the document, then each partial
                        // reference, then each document in ReferencedToMe, then each in
                        // ReferencedByMe.
                        switch (docType)
                        {
                            case DocumentTypes.WithholdingTax:
                                // The explicit cast throws InvalidCastException if the row isn't a
                                // TaxDocumentResult, and the catch below logs it; an empty list
                                // gives null and nothing is sent.
                                var taxResponse = (TaxDocumentResult)responseObject.List.FirstOrDefault();
                                if (taxResponse != null)
                                {
                                    responseString = JsonConvert.SerializeObject(taxResponse, _jsonSerializerSettings);
                                    var data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                    _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                    _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                    // Each partial reference is reloaded through the one-argument
                                    // lookup using only its DocumentId, and that row is sent under
                                    // both tags.
                                    if (taxResponse.PartialReference != null && taxResponse.PartialReference.Count > 0)
                                    {
                                        taxResponse.PartialReference.ForEach((partialItem) =>
                                        {
                                            // If result1.List is empty, FirstOrDefault gives null,
                                            // which Json.NET serializes as the text null, and that
                                            // is what gets encoded and sent.
                                            var result1 = _getDocumentList(partialItem.DocumentId);
                                            if (result1 != null && result1.List != null)
                                            {
                                                // responseString and data are captured by the lambda
                                                // and overwritten on each item; each pair of enqueue
                                                // calls uses the value computed just before it.
                                                responseString = JsonConvert.SerializeObject(result1.List.FirstOrDefault(), _jsonSerializerSettings);
                                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                            }
                                        });
                                    }

                                    // ReferencedToMe entries carry their own DocumentType, so the
                                    // typed lookup queries the entity set of that type.
                                    if (taxResponse.ReferencedToMe != null && taxResponse.ReferencedToMe.Count() > 0)
                                    {
                                        taxResponse.ReferencedToMe.ForEach((refToMe) =>
                                        {
                                            var result1 = _getDocumentList(refToMe.DocumentId, refToMe.DocumentType, false);
                                            if (result1 != null && result1.List != null)
                                            {
                                                responseString = JsonConvert.SerializeObject(result1.List.FirstOrDefault(), _jsonSerializerSettings);
                                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                            }
                                        });
                                    }

                                    // ReferencedByMe entries are looked up by ReferenceId and
                                    // ReferenceDocumentType rather than by DocumentId and
                                    // DocumentType.
                                    if (taxResponse.ReferencedByMe != null && taxResponse.ReferencedByMe.Count() > 0)
                                    {
                                        taxResponse.ReferencedByMe.ForEach((refByMe) =>
                                        {
                                            var result1 = _getDocumentList(refByMe.ReferenceId, refByMe.ReferenceDocumentType, false);
                                            if (result1 != null && result1.List != null)
                                            {
                                                responseString = JsonConvert.SerializeObject(result1.List.FirstOrDefault(), _jsonSerializerSettings);
                                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                            }
                                        });
                                    }
                                }
                                break;

                            // Same sequence as WithholdingTax, except the first row must be a
                            // PayableDocumentResult.
                            case DocumentTypes.WithholdingTaxPaymentVoucher:
                                // A row of another class makes this cast throw, which is logged by
                                // the catch; any payloads already queued stay queued.
                                var paymentVoucherResponse = (PayableDocumentResult)responseObject.List.FirstOrDefault();
                                if (paymentVoucherResponse != null)
                                {
                                    responseString = JsonConvert.SerializeObject(paymentVoucherResponse, _jsonSerializerSettings);
                                    var data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                    _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                    _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                    // Partial references are reloaded by DocumentId alone, through
                                    // the one-argument lookup, as in the WithholdingTax case.
                                    if (paymentVoucherResponse.PartialReference != null && paymentVoucherResponse.PartialReference.Count > 0)
                                    {
                                        paymentVoucherResponse.PartialReference.ForEach((partialItem) =>
                                        {
                                            var result1 = _getDocumentList(partialItem.DocumentId);
                                            if (result1 != null && result1.List != null)
                                            {
                                                responseString = JsonConvert.SerializeObject(result1.List.FirstOrDefault(), _jsonSerializerSettings);
                                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                            }
                                        });
                                    }

                                    // The typed lookup uses each entry's own DocumentType to
                                    // choose the entity set.
                                    if (paymentVoucherResponse.ReferencedToMe != null && paymentVoucherResponse.ReferencedToMe.Count() > 0)
                                    {
                                        paymentVoucherResponse.ReferencedToMe.ForEach((refToMe) =>
                                        {
                                            var result1 = _getDocumentList(refToMe.DocumentId, refToMe.DocumentType, false);
                                            if (result1 != null && result1.List != null)
                                            {
                                                responseString = JsonConvert.SerializeObject(result1.List.FirstOrDefault(), _jsonSerializerSettings);
                                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                            }
                                        });
                                    }

                                    // These entries are resolved through ReferenceId and
                                    // ReferenceDocumentType, matching the other two cases.
                                    if (paymentVoucherResponse.ReferencedByMe != null && paymentVoucherResponse.ReferencedByMe.Count() > 0)
                                    {
                                        paymentVoucherResponse.ReferencedByMe.ForEach((refByMe) =>
                                        {
                                            var result1 = _getDocumentList(refByMe.ReferenceId, refByMe.ReferenceDocumentType, false);
                                            if (result1 != null && result1.List != null)
                                            {
                                                responseString = JsonConvert.SerializeObject(result1.List.FirstOrDefault(), _jsonSerializerSettings);
                                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                            }
                                        });
                                    }
                                }
                                break;

                            // Every docType not named above, including all types _getDocumentList
                            // handles, expects the row to be a DocumentResult.
                            default:
                                var response = (DocumentResult)responseObject.List.FirstOrDefault();
                                if (response != null)
                                {
                                    responseString = JsonConvert.SerializeObject(response, _jsonSerializerSettings);
                                    var data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                    _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                    _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                    // Related documents are queued only after the main document's
                                    // two messages, so within one call the main payload is always
                                    // queued first.
                                    if (response.PartialReference != null && response.PartialReference.Count > 0)
                                    {
                                        response.PartialReference.ForEach((partialItem) =>
                                        {
                                            var result1 = _getDocumentList(partialItem.DocumentId);
                                            if (result1 != null && result1.List != null)
                                            {
                                                responseString = JsonConvert.SerializeObject(result1.List.FirstOrDefault(), _jsonSerializerSettings);
                                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                            }
                                        });
                                    }

                                    // ReferencedToMe is tested with Count() before ForEach, so an
                                    // empty collection skips the loop entirely.
                                    if (response.ReferencedToMe != null && response.ReferencedToMe.Count() > 0)
                                    {
                                        response.ReferencedToMe.ForEach((refToMe) =>
                                        {
                                            var result1 = _getDocumentList(refToMe.DocumentId, refToMe.DocumentType, false);
                                            if (result1 != null && result1.List != null)
                                            {
                                                responseString = JsonConvert.SerializeObject(result1.List.FirstOrDefault(), _jsonSerializerSettings);
                                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                            }
                                        });
                                    }

                                    // Each referenced document is fetched and sent separately, so
                                    // a call with several references issues one lookup and two
                                    // enqueue calls per reference.
                                    if (response.ReferencedByMe != null && response.ReferencedByMe.Count() > 0)
                                    {
                                        response.ReferencedByMe.ForEach((refByMe) =>
                                        {
                                            var result1 = _getDocumentList(refByMe.ReferenceId, refByMe.ReferenceDocumentType, false);
                                            if (result1 != null && result1.List != null)
                                            {
                                                responseString = JsonConvert.SerializeObject(result1.List.FirstOrDefault(), _jsonSerializerSettings);
                                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChanged, messageMode, data);
                                                _webSocket.EnqueueMessageAsync(OptionKey.CompanyId, _currentProfile.Company.Id.ToString(), MessageTag.DataChangedAll, messageMode, data);

                                            }
                                        });
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, from a lookup, a cast, serialization or enqueueing, is logged
                // with this fixed message and then with the exception itself. It is not rethrown,
                // and messages queued before the failure are not withdrawn.
                Logger.Write("Document created/updated but can't refresh on ui.");
                Logger.Write(ex);

            }
            ApmHelper.StopSpan(span);

            // Returns the first reloaded row even if sending failed. Null covers Delete, ids of 0
            // or below, a lookup that returned nothing or an empty list, and an exception thrown
            // before responseObject was assigned.
            if (responseObject == null)
                return null;

            else if (responseObject.List.Count() > 0)
                return responseObject.List.First();

            else
                return null;
        }

        // reload new documents to ui.
        public IDocumentResult EnqueueMessage(IDocument document, MessageMode messageMode, DocumentTypes docType)
        {
            // This overload reloads the given document and sends it to the company's clients. It
            // has no Delete branch and no APM span, and it sends no related documents. When the
            // lookup returns an empty list, it sends the bare document Id instead.
            string responseString = null;
            var data = "";
            IDocumentListResult documentListResult = null;
            JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize
            };

            try
            {
                // A null document or an Id of 0 or below skips the lookup, so nothing is sent and
                // null is returned.
                if (document != null && document.Id > 0)
                {
                    // A document of this logic's own _documentType uses the one-argument lookup; a
                    // document of any other type is looked up in the entity set for its own type.
                    if (_documentType == document.GetDocumentType())
                    {
                        documentListResult = _getDocumentList(document.Id);
                    }
                    else
                    {
                        // A missing PartialPaymentMethod counts as WholeDocument.
                        var method = document.PartialPaymentMethod.HasValue ? document.PartialPaymentMethod.Value : PartialPaymentMethod.WholeDocument;
                        
                        // Only a quotation whose method compares above WholeDocument by enum value
                        // is loaded with isPartialQT true. A quotation with no
                        // PartialPaymentMethod resolves to WholeDocument and takes the false
                        // branch, as does every non-quotation type.
                        if (document.GetDocumentType() == DocumentTypes.Quotation && method > PartialPaymentMethod.WholeDocument)
                        {
                            documentListResult = _getDocumentList(document.Id, document.GetDocumentType(), true);
                        }
                        else
                        {
                            documentListResult = _getDocumentList(document.Id, document.GetDocumentType(), false);
                        }
                    }
                }
                

                // The docType argument, not the document's own type, chooses the cast below, so a
                // row of a different result class throws and is logged by the catch.
                if (documentListResult != null && documentListResult.List != null)
                {
                    switch (docType)
                    {
                        case DocumentTypes.WithholdingTax:
                            // An empty list makes this null, which selects the bare-id fallback
                            // branch below.
                            var taxResponse = (TaxDocumentResult)documentListResult.List.FirstOrDefault();
                            if (taxResponse != null)
                            {
                                responseString = JsonConvert.SerializeObject(taxResponse, _jsonSerializerSettings);
                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));
                                
                                // The company id is read from the current profile in each branch
                                // and used as the routing value for both messages.
                                var companyId = _currentProfile.Company.Id;

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChanged,
                                    messageMode,
                                    data
                                );

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChangedAll,
                                    messageMode,
                                    data
                                );

                            }
                            else
                            {
                                // With no row found, the payload is only the id: Id 42 serializes
                                // to the text 42, which Base64-encodes to NDI=, so clients receive
                                // a number instead of a document object.
                                responseString = JsonConvert.SerializeObject(document.Id, _jsonSerializerSettings);
                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));

                                var companyId = _currentProfile.Company.Id;

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChanged,
                                    messageMode,
                                    data
                                );

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChangedAll,
                                    messageMode,
                                    data
                                );
                            }
                            break;

                        case DocumentTypes.WithholdingTaxPaymentVoucher:
                            // Same flow as WithholdingTax, with PayableDocumentResult as the
                            // expected row class and the same bare-id fallback.
                            var paymentVoucherResponse = (PayableDocumentResult)documentListResult.List.FirstOrDefault();
                            if (paymentVoucherResponse != null)
                            {
                                responseString = JsonConvert.SerializeObject(paymentVoucherResponse, _jsonSerializerSettings);
                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));

                                var companyId = _currentProfile.Company.Id;

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChanged,
                                    messageMode,
                                    data
                                );

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChangedAll,
                                    messageMode,
                                    data
                                );

                            }
                            else
                            {
                                // The fallback payload holds only document.Id, encoded exactly as
                                // in the WithholdingTax fallback.
                                responseString = JsonConvert.SerializeObject(document.Id, _jsonSerializerSettings);
                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));

                                var companyId = _currentProfile.Company.Id;

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChanged,
                                    messageMode,
                                    data
                                );

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChangedAll,
                                    messageMode,
                                    data
                                );
                            }
                            break;

                        default:
                            // Each docType not named above expects a DocumentResult row.
                            var response = (DocumentResult)documentListResult.List.FirstOrDefault();
                            if (response != null)
                            {
                                responseString = JsonConvert.SerializeObject(response, _jsonSerializerSettings);
                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));

                                var companyId = _currentProfile.Company.Id;

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChanged,
                                    messageMode,
                                    data
                                );

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChangedAll,
                                    messageMode,
                                    data
                                );

                            }
                            else
                            {
                                // The bare-id fallback is sent under both tags, as for the other
                                // two result classes.
                                responseString = JsonConvert.SerializeObject(document.Id, _jsonSerializerSettings);
                                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(responseString));

                                var companyId = _currentProfile.Company.Id;

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChanged,
                                    messageMode,
                                    data
                                );

                                _webSocket.EnqueueMessageAsync(
                                    OptionKey.CompanyId,
                                    companyId.ToString(),
                                    MessageTag.DataChangedAll,
                                    messageMode,
                                    data
                                );
                            }
                            break;
                    }
                }
            }


            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller gets a return value
                // instead of an exception; payloads queued before the failure remain queued.
                Logger.Write("Document created/updated but can't refresh on ui.");
                Logger.Write(ex);
            }


            // Returns the first reloaded row whether or not sending succeeded. Null covers a
            // skipped lookup, a lookup returning nothing or an empty list, and an exception thrown
            // before documentListResult was assigned.
            if (documentListResult == null)
                return null;

            else if (documentListResult.List.Count() > 0)
                return documentListResult.List.First();

            else
                return null;

        }
    }
}
