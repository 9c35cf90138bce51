/*
 * Builds the list result for one page of documents. It first gathers document references pointing
 * to and made by the page's SQL ids, then loads what each document type needs: withholding tax
 * lines for receipts, partial-payment Mongo bodies, batch tax filings, payment-method records and
 * cheque transaction views. All of it is passed, shared across rows, to _toDocumentResult once per
 * row. Several steps change the page rows in place, and with partial quotations and bill filters,
 * invoices are recalculated and saved back to Mongo. The order matters because later reference
 * filters overwrite otherRefs, inVoiceRefByMe and suplierInVoiceRefToMe set by earlier ones.
 */
using AutoMapper;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Handlers;
using Dallanix.Data.Handlers.Documents;
using Dallanix.Data.Interfaces;
using Dallanix.Data.Interfaces.MongoDocument;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver;
using Core.Interface;
using System.Data.Entity;
using Dallanix.CurrentProfile;
using Dallanix.Logic.MigrateProject.Extensions;

namespace Dallanix.Logic
{
    public abstract partial class BaseDocumentLogic<T, TJson>
        where T : class, IDocument
        where TJson : class, IMongoDocument, new()
    {
        #region DocumentModel
        /// <summary>
        /// Gets the page (List, CurrentPage, Total, TotalValue) from _documentListModel and the
        /// filters from _searchQuery. _isDB is copied to the result unchanged. _queryableDoc
        /// decides where the reference type and the total value come from, and isPartialQT switches
        /// on the partial-quotation paths.
        /// </summary>
        private IDocumentListResult PrepareDocument(IDocumentList _documentListModel, DocumentQuery _searchQuery, bool _isDB, IQueryable<IDocument> _queryableDoc = null, bool isPartialQT = false)
        {
            // These are the SQL ids (Current.Id) of the page rows, in page order; most reference
            // lookups below are keyed by them. An empty page gives an empty list.
            var DocumentIds = _documentListModel.List.Select(s => s.Current.Id).ToList();
            // A single context is used for every SQL read in this method, and it is also passed to
            // FindPartialPaymentsRef.
            var context = (Data.InvoicingEntities)_documentDataHandler.Context();
            List<Dallanix.Data.DocumentReference> docRefToMe = null;
            List<Dallanix.Data.DocumentReference> docRefByMe = null;
            // GetRefDocs fills the to-me list and GetDocs the by-me list, both for the same ids.
            // The two branches differ only in which document type is passed to them.
            if (_queryableDoc != null)
            {
                // The type is read from the query's first row. An empty query has no documents on
                // the page, so the logic's own type is used.
                var docType = _queryableDoc.FirstOrDefault()?.GetDocumentType() ?? _documentType;
                // The results are materialised and converted with ToTokenInputJson, so later steps
                // filter plain lists instead of querying again.
                docRefToMe = _documentReferenceService.GetRefDocs(DocumentIds.ToArray(), docType).ToList().ToTokenInputJson().ToList();
                docRefByMe = _documentReferenceService.GetDocs(DocumentIds.ToArray(), docType).ToList().ToTokenInputJson().ToList();
            }
            else
            {
                // Without a query, the logic's own _documentType is the reference type.
                docRefToMe = _documentReferenceService.GetRefDocs(DocumentIds.ToArray(), _documentType).ToList().ToTokenInputJson().ToList();
                docRefByMe = _documentReferenceService.GetDocs(DocumentIds.ToArray(), _documentType).ToList().ToTokenInputJson().ToList();
            }

            // This loads every bank with no company filter, for the bank names of the grid rows.
            var banks = context.Bank.ToList();
            var bankAccountsForRec = context.BankAccount.Where(b => b.CompanyId == _currentProfile.Company.Id).ToList();
            // These are references to the page from IV documents. They are used below only when
            // this logic lists RE documents.
            var refToMe = docRefToMe.Where(c => c.DocumentType == DocumentTypes.IV).ToList();
            // Example: an RE page with two to-me references from IV documents enters this block;
            // an RE page with none skips it and keeps any existing TaxIvItems.
            if (refToMe.Count() > 0 && _documentType == DocumentTypes.RE)
            {
                // The DocumentId of each IV reference is used as a key into the WithholdingTax
                // table, scoped to the current company. Tracking is off because the rows are only
                // read.
                var refDocIds = refToMe.Select(s => s.DocumentId).ToList();
                var refDocumentListModel = context.WithholdingTax.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && refDocIds.Contains(c.Id)).ToList().Select(s => s as IDocument).ToList();
                // Each SQL row's DocumentId is parsed as a Mongo ObjectId, and ObjectId.Parse
                // throws on a string that is not a valid ObjectId.
                var refDocumentIds = refDocumentListModel.Select(s => ObjectId.Parse(s.DocumentId)).ToList();
                // The Mongo bodies come from the "TaxDocumentCollection" collection through a
                // handler created here, separate from _mongoHandler's own collection.
                var documentListModels = ((IMongoDataHandler<TaxDocument, IMongoDBContext>)new MongoDataHandler<TaxDocument, IMongoDBContext>(_mongoHandler.Context(), "TaxDocumentCollection")).FindDocuments(refDocumentIds);
                // This inner join pairs each Mongo body with the SQL row whose DocumentId equals
                // the body's id string. SQL rows with no Mongo body are left out.
                var docMongoModel = documentListModels.Join(refDocumentListModel, mongo => mongo.Id.ToString(), document => document.DocumentId, (mongo, document) => new DocumentModel<IDocument, TaxDocument>
                {
                    Current = document,
                    CurrentJson = mongo
                });

                // The second join maps back from the SQL rows, so there is one model per SQL row
                // that has a matching Mongo body, carrying that body as CurrentJson.
                var refDocModel = refDocumentListModel.Join(docMongoModel, document => document.DocumentId, mongo => mongo.Current.DocumentId, (document, mongo) => new DocumentModel<IDocument, TaxDocument>
                {
                    Current = document,
                    CurrentJson = mongo.CurrentJson
                }).ToList();

                // Each page row (a receipt) is handled separately, and its TaxIvItems are built
                // only from the bills that reference it.
                _documentListModel.List.ToList().ForEach(w =>
                {
                    // Takes only the IV references whose ReferenceId is this receipt's id.
                    var BillRef = docRefToMe.Where(s => s.DocumentType == DocumentTypes.IV && s.ReferenceId == w.Current.Id).ToList();
                    // These are the tax documents whose SQL id is the DocumentId of one of this
                    // receipt's IV references.
                    var refbillsModel = refDocModel.Where(r => BillRef.Select(s => s.DocumentId).Contains(r.Current.Id)).ToList();
                    var billsTax = new List<TaxIvItem>();
                    refbillsModel.ForEach(s =>
                    {
                        s.CurrentJson.TaxDocumentDetails.ForEach(t =>
                        {
                            // Tax lines with no VatItemId are skipped.
                            if (!string.IsNullOrEmpty(t.VatItemId))
                            {
                                // Only this bill's own references to the receipt are used, so
                                // each tax line is added once per reference the bill itself made,
                                // with that reference's Applied and OverPaid.
                                BillRef.Where(br => br.DocumentId == s.Current.Id).ToList().ForEach(br =>
                                {
                                    // A line is added only for a positive Amount. Example: a bill
                                    // with tax lines of 500 and 0 and two references to this
                                    // receipt adds two items, both for the 500 line.
                                    if (t.Amount > 0)
                                    {
                                        // remainAmount and baseRemainAmount both start at the
                                        // line's Amount. Applied and OverPaid come from the
                                        // reference, not from the tax line.
                                        billsTax.Add(new TaxIvItem
                                        {
                                            tax = t.VatValue,
                                            documentId = s.Current.Id,
                                            date = t.Date,
                                            no = t.DocumentSerial,
                                            remainAmount = t.Amount,
                                            overPaidAmount = br.OverPaid,
                                            currentrRemainAmount = br.Applied,
                                            baseRemainAmount = t.Amount,
                                        });
                                    }
                                });
                            }
                        });
                    });
                    // Rows that already carry TaxIvItems keep them, and the built billsTax list is
                    // dropped for that row.
                    if (w.CurrentJson.TaxIvItems == null)
                    {
                        w.CurrentJson.TaxIvItems = billsTax;
                    }
                });
            }
            // Partial-payment references are worked out from both reference lists. The result is
            // used below to load partial-payment bodies and is also passed to every row.
            var partialPaymentRef = FindPartialPaymentsRef(isPartialQT, context, docRefToMe, docRefByMe);
            var otherRefs = new List<DocumentReference>();
            // These are by-me references with no usable ReferenceId (null or not positive). The
            // next filter adds those whose Reference text contains both this type's initial and
            // its serial-config initial. A reference that meets both conditions is kept twice.
            var otherRefsFilterByReferenceId = docRefByMe.Where(x => x.ReferenceId == null || x.ReferenceId <= 0).ToList();
            var otherRefsFilterByReference = docRefByMe.Where(a => a.Reference != null && a.Reference.Contains(_documentType.GetDocumentIntial()) && a.Reference.Contains(_documentType.GetDocumentSerialConfigIntial())).ToList();
            otherRefsFilterByReferenceId.AddRange(otherRefsFilterByReference);
            if (otherRefsFilterByReferenceId != null && otherRefsFilterByReferenceId.Count() > 0)
            {
                // When either filter matches, those references become otherRefs and the BQ
                // fallback below is skipped.
                otherRefs = otherRefsFilterByReferenceId;
            }
            else
            {
                // As a fallback, only for QT: references made by the page that convert to BQ are
                // collected, and the references made by those BQ documents are loaded as
                // otherRefs.
                var otherRefsByMe = docRefByMe.Where(c => c.Type == DocumentReferenceTypes.DocumentConvert && c.ReferenceDocumentType == DocumentTypes.BQ).ToList();
                if (otherRefsByMe != null && otherRefsByMe.Count() > 0 && _documentType == DocumentTypes.QT)
                {
                    var refIds = otherRefsByMe.Select(s => s.DocumentId).ToArray();
                    otherRefs = _documentReferenceService.GetDocs(refIds, DocumentTypes.BQ).ToList().ToTokenInputJson().ToList();
                }
            }
            // The same pair of filters is applied to the to-me references, checking DocumentId and
            // the Document text. A match here replaces whatever otherRefs held from the by-me
            // side.
            var docRefToMeFilterByDocumentId = docRefToMe.Where(x => x.DocumentId == null || x.DocumentId <= 0).ToList();
            var docRefToMeFilterByReference = docRefToMe.Where(a => a.Document != null && a.Document.Contains(_documentType.GetDocumentIntial()) && a.Document.Contains(_documentType.GetDocumentSerialConfigIntial())).ToList();
            docRefToMeFilterByDocumentId.AddRange(docRefToMeFilterByReference);
            if (docRefToMeFilterByDocumentId != null && docRefToMeFilterByDocumentId.Count() > 0)
            {
                otherRefs = docRefToMeFilterByDocumentId;
                // For BQ and QT, only the DocumentConvert rows among the matches are kept. Their
                // DocumentIds are treated as BQ documents, and the references those BQ documents
                // make become otherRefs.
                if (_documentType == DocumentTypes.BQ || _documentType == DocumentTypes.QT)
                {
                    var refIds = docRefToMeFilterByDocumentId.Where(c => c.Type == DocumentReferenceTypes.DocumentConvert).Select(s => s.DocumentId).ToArray();
                    otherRefs = _documentReferenceService.GetDocs(refIds, DocumentTypes.BQ).ToList().ToTokenInputJson().ToList();
                }
            }
            // These are the thirteen document types kept in inVoiceRefByMe and passed to
            // GetReferring for otherRefs.
            var listForDocumentType = new List<DocumentTypes>() { DocumentTypes.QT, DocumentTypes.RK, DocumentTypes.BQ, DocumentTypes.DO, DocumentTypes.DR, DocumentTypes.IV, DocumentTypes.PO, DocumentTypes.RC, DocumentTypes.CB, DocumentTypes.BL, DocumentTypes.RE, DocumentTypes.CI, DocumentTypes.WT };
            // References made by the page are expanded with their status by the reference service,
            // then cut down to the listed types. This value can be replaced later by the filtered
            // by-me references.
            var inVoiceRefByMe = _documentReferenceService.GetReferringByMeWithStatus(docRefByMe, _documentListModel, _documentType).Where(c => listForDocumentType.Contains(c.DocumentType)).ToList();
            //Bill OtherRef that has no status.
            otherRefs = _documentReferenceService.GetReferring(otherRefs, _documentListModel, _documentType, listForDocumentType);
            // For these eight listed types, supplier invoices and batch tax filings are looked up,
            // and the later by-me match recomputes suplierInVoiceRefToMe.
            var listDocumentTypesForGetRef = new List<DocumentTypes>
            {
                DocumentTypes.BL, DocumentTypes.RC, DocumentTypes.BQ, DocumentTypes.QT, DocumentTypes.WT, DocumentTypes.PO, DocumentTypes.DO, DocumentTypes.RK
            };
            var suplierInVoiceRefToMe = new List<SupplierInvoice>();
            var batchTaxFilingRefToMe = new List<BatchTaxFiling>();
            if (listDocumentTypesForGetRef.Contains(_documentType))
            {
                suplierInVoiceRefToMe = _documentReferenceService.GetSupplierInvoicesRefToMe(DocumentIds.ToArray(), _documentType);
            }
            // This stays null except for BL, where it holds whatever GetTotalPaymentAmount
            // returns. It is passed to every row as an object.
            object payAmtBox = null;
            if (_documentType == DocumentTypes.BL)
            {
                // For BL the to-me list is replaced by the payment-referring list, so every later
                // step that reads docRefToMe sees the replaced list.
                docRefToMe = _documentReferenceService.GetPaymentReferring(docRefToMe, _documentListModel);
                // These are Mongo DocumentId strings, not SQL ids. References whose RefDocument
                // equals one of them are loaded from SQL for the current company.
                var partialPaymentIds = _documentListModel.List.Select(c => c.Current.DocumentId).ToArray();
                var paymentReferings = context.DocumentReference.Where(w => w.CompanyId == _currentProfile.Company.Id && partialPaymentIds.Contains(w.RefDocument)).ToList().ToTokenInputJson().ToList();
                payAmtBox = _documentReferenceService.GetTotalPaymentAmount(_documentListModel, paymentReferings);
            }

            // Tax filing types (OT, PP30, PP36, PP4) join the reference types in looking up batch
            // tax filings.
            var listTaxFiling = new List<DocumentTypes> { DocumentTypes.OT, DocumentTypes.PP30, DocumentTypes.PP36, DocumentTypes.PP4 };
            if (listDocumentTypesForGetRef.Contains(_documentType) || listTaxFiling.Contains(_documentType))
            {
                // Only rows that implement IBatchTaxFilingItem and have a BatchTaxFilingId add an
                // id. Two rows in the same batch add the id twice.
                var batchTaxFilingIds =
                    _documentListModel.List.Where(c =>
                            (c.Current is IBatchTaxFilingItem && ((IBatchTaxFilingItem)c.Current).BatchTaxFilingId != null))
                        .Select(c => ((IBatchTaxFilingItem)c.Current).BatchTaxFilingId.Value).ToArray();

                // With no ids the lookup is skipped, and batchTaxFilingRefToMe stays an empty
                // list.
                if (batchTaxFilingIds.Count() > 0)
                {
                    batchTaxFilingRefToMe = _documentReferenceService.GetBatchTaxFilingRefToMe(batchTaxFilingIds);
                }
            }

            //query bill + partial quotation + have filter invoiceReference toke input bill
            if (isPartialQT && _documentType == DocumentTypes.IV && _searchQuery.InputBills != null && _searchQuery.InputBills.Count() > 0)
            {
                // Only page rows that implement IInvoiceBill take part in the bill merge.
                var invoiceReferences = _documentListModel.List.Where(l => l.Current is Dallanix.Data.Interfaces.MongoDocument.IInvoiceBill).ToList();
                if (invoiceReferences != null && invoiceReferences.Count() > 0)
                {
                    var billIds = _searchQuery.InputBills.Select(s => s.id).ToArray();
                    // The bills are loaded by the token-input ids of the bill filter. Each bill is
                    // matched to page invoices by their shared Mongo DocumentId string.
                    var billDatas = GetQuotationFromBill(billIds);
                    billDatas.ForEach(bill =>
                    {
                        var currentInvoice = invoiceReferences.Where(i => i.Current.DocumentId == bill.DocumentId).ToList();
                        currentInvoice.ForEach(invoiceReference =>
                        {
                            if (invoiceReference != null)
                            {
                                // The invoice body is read fresh from Mongo by its numerical id (the
                                // SQL id) instead of using the page's CurrentJson. Changes made to
                                // the page copy are not seen here.
                                var currentInvoiceJson = ((IMongoDataHandler<Invoice, IMongoDBContext>)new MongoDataHandler<Invoice, IMongoDBContext>(_mongoHandler.Context(), _documentType.GetMongoCollectionName())).Find(invoiceReference.Current.Id);
                                bool isVatInclusive = currentInvoiceJson.IsVatInclusive;
                                // Each invoice product takes its quotation link and crop fields
                                // from the bill product with the same ProductUniqueId. If the
                                // invoice product has no unique id, the match is on Description
                                // and the first match wins.
                                foreach (var product in currentInvoiceJson.ProductItems)
                                {
                                    var fromBill = bill.CurrentJson.ProductItems.FirstOrDefault(pi => !string.IsNullOrEmpty(product.ProductUniqueId) ? pi.ProductUniqueId == product.ProductUniqueId : pi.Description == product.Description);
                                    if (fromBill != null)
                                    {
                                        product.transectionQuotationId = fromBill.transectionQuotationId;
                                        product.transectionQuotationPage = fromBill.transectionQuotationPage;
                                        product.transectionQuotationType = fromBill.transectionQuotationType;
                                        product.transectionQuotationWidth = fromBill.transectionQuotationWidth;
                                        product.transectionQuotationHeight = fromBill.transectionQuotationHeight;
                                        product.transectionQuotationCropX = fromBill.transectionQuotationCropX;
                                        product.transectionQuotationCropY = fromBill.transectionQuotationCropY;
                                        product.transectionQuotationCropHeight = fromBill.transectionQuotationCropHeight;
                                        product.transectionQuotationCropWidth = fromBill.transectionQuotationCropWidth;
                                        product.transectionQuotationOriginalFileUrl = fromBill.transectionQuotationOriginalFileUrl;
                                        product.transectionQuotationOriginalFileName = fromBill.transectionQuotationOriginalFileName;
                                        product.transectionQuotationPreviewUrl = fromBill.transectionQuotationPreviewUrl;
                                    }
                                }
                                Dallanix.Data.Models.Mongo.TaxIvAmount calculation = new Data.Models.Mongo.TaxIvAmount();
                                // Inside this block the logic type is IV, so the chart-of-accounts
                                // calculation runs and its three chart-of-accounts amounts are
                                // copied onto the invoice.
                                if (_documentType == DocumentTypes.IV)
                                {
                                    var companyChartOfAccounts = GetChartOfAccountByCompanyId();
                                    calculation = CalculateTaxIvAmount.CalculateTaxIvAmountAndSelectSourceRefListAndFillDefaultCategory(currentInvoiceJson.ProductItems, (TaxTypes)currentInvoiceJson.TaxType, isVatInclusive, companyChartOfAccounts);
                                    currentInvoiceJson.BeforeDiscountInChartOfAccount = calculation.BeforeDiscountInChartOfAccount;
                                    currentInvoiceJson.BillWhtAmountInChartOfAccount = calculation.BillWhtAmountInChartOfAccount;
                                    currentInvoiceJson.BillDiscountInChartOfAccount = calculation.BillDiscountInChartOfAccount;
                                }
                                else
                                {
                                    calculation = CalculateTaxIvAmount.CalculateOtherDocTypeTaxIvAmount(currentInvoiceJson.ProductItems, (TaxTypes)currentInvoiceJson.TaxType, isVatInclusive);
                                }
                                // AutoMapper maps the calculation to InvoiceTaxAmount, and the
                                // totals below are copied from that mapped object.
                                Dallanix.Data.Models.Mongo.InvoiceTaxAmount amounts = Mapper.Map<TaxIvAmount, InvoiceTaxAmount>(calculation);
                                // A negative net is shown as zero, but TotalAmountExcludingVat
                                // keeps the raw value. Example: NetAmount -50 stores NetAmount 0
                                // and TotalAmountExcludingVat -50.
                                currentInvoiceJson.NetAmount = amounts.NetAmount < 0 ? 0 : amounts.NetAmount;
                                currentInvoiceJson.TotalVatAmount = amounts.TotalVatAmount;
                                currentInvoiceJson.TotalAmount = amounts.TotalAmount;
                                currentInvoiceJson.TotalAmountExcludingVat = amounts.NetAmount;
                                currentInvoiceJson.BillWhtPercent = amounts.BillWhtPercent;
                                currentInvoiceJson.BillWhtRateBase = amounts.BillWhtRateBase;
                                currentInvoiceJson.BillWhtAmount = amounts.BillWhtAmount;
                                currentInvoiceJson.BeforeDiscount = amounts.BeforeDiscount;
                                currentInvoiceJson.BillDiscountPercent = amounts.BillDiscountPercent;
                                currentInvoiceJson.BillDiscountRateBase = amounts.BillDiscountRateBase;
                                currentInvoiceJson.BillDiscount = amounts.BillDiscount;
                                // The percentage is reset to 0, and both TotalAmountValue and
                                // Amount take the recalculated TotalAmount.
                                currentInvoiceJson.TotalAmountPercent = 0;
                                currentInvoiceJson.TotalAmountValue = amounts.TotalAmount;
                                currentInvoiceJson.Amount = amounts.TotalAmount;
                                // An earlier pass moved the tax items to BillTaxItems, read when
                                // TaxIvItems is null. It reads .Id from what CheckNull returns.
                                TaxIvItem TaxIvItem = CheckNull.IsNotNull((currentInvoiceJson.TaxIvItems ?? currentInvoiceJson.BillTaxItems).FirstOrDefault<TaxIvItem>());
                                currentInvoiceJson.BillTaxItemId = TaxIvItem.Id;
                                // The tax items move to BillTaxItems and TaxIvItems is cleared
                                // before saving; a later pass keeps the BillTaxItems it finds.
                                currentInvoiceJson.BillTaxItems = currentInvoiceJson.TaxIvItems ?? currentInvoiceJson.BillTaxItems;
                                currentInvoiceJson.TaxIvItems = null;
                                ((IMongoDataHandler<Invoice, IMongoDBContext>)new MongoDataHandler<Invoice, IMongoDBContext>(_mongoHandler.Context(), _documentType.GetMongoCollectionName())).Update(invoiceReference.Current.Id, currentInvoiceJson);
                                invoiceReference.CurrentJson = currentInvoiceJson;
                            }
                        });
                    });
                }
            }

            // The by-me references are filtered again with the same two rules as for otherRefs,
            // checking DocumentId and the Document text this time. If anything matches,
            // inVoiceRefByMe is replaced.
            var docRefByMeFilterByDocumentId = docRefByMe.Where(x => x.DocumentId == null || x.DocumentId <= 0).ToList();
            var docRefByMeFilterByReference = docRefByMe.Where(a => a.Document != null && a.Document.Contains(_documentType.GetDocumentIntial()) && a.Document.Contains(_documentType.GetDocumentSerialConfigIntial())).ToList();
            docRefByMeFilterByDocumentId.AddRange(docRefByMeFilterByReference);
            if (docRefByMeFilterByDocumentId != null && docRefByMeFilterByDocumentId.Count() > 0)
            {
                inVoiceRefByMe = docRefByMeFilterByDocumentId.Where(c => listForDocumentType.Contains(c.DocumentType)).ToList();
                //Bill InvoiceRefByMe that has no status.
                if (listDocumentTypesForGetRef.Contains(_documentType))
                {
                    // For the eight listed types the matches go through GetReferring instead,
                    // which replaces the plain type filter just applied.
                    inVoiceRefByMe = _documentReferenceService.GetReferring(docRefByMeFilterByDocumentId, _documentListModel, _documentType, listForDocumentType);
                }
                if (listDocumentTypesForGetRef.Contains(_documentType))
                {
                    var supplierInVoiceRefByMe = _documentReferenceService.GetReferring(docRefByMeFilterByDocumentId, _documentListModel, _documentType, new List<DocumentTypes>() { DocumentTypes.WT });
                    // Each WT reference is resolved to its SQL SupplierInvoice by the referring
                    // document's id, with one query per reference. References with no SQL row are
                    // dropped.
                    suplierInVoiceRefToMe = supplierInVoiceRefByMe.Select(c => context.SupplierInvoice.AsNoTracking().FirstOrDefault(s => s.Id == c.DocumentId)).Where(c => c != null).ToList();
                }
            }
            // These empty placeholder objects are passed unchanged to every row.
            var qtMongoDoc = new SupplierInvoice { };
            var qtSqlDoc = new TransactionJournal { };
            var partialRefs = new List<PartialReference>();
            // Partial-payment references are split by type. QT ids are looked up in the
            // BillingNote table, IV in Invoice, WT in SupplierInvoice, CI in CashInvoice and RC in
            // Receipt. All lookups are company-scoped and skip deleted rows.
            if (partialPaymentRef.Count() > 0)
            {
                var Ids = partialPaymentRef.Where(s => s.DocumentType == DocumentTypes.QT).Select(s => s.DocumentId).ToList();
                var billingNotes = context.BillingNote.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && Ids.Contains(c.Id)).ToList();
                Ids = partialPaymentRef.Where(s => s.DocumentType == DocumentTypes.IV).Select(s => s.DocumentId).ToList();
                var invoices = context.Invoice.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && Ids.Contains(c.Id)).ToList();
                Ids = partialPaymentRef.Where(s => s.DocumentType == DocumentTypes.WT).Select(s => s.DocumentId).ToList();
                var supplierInvoices = context.SupplierInvoice.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && Ids.Contains(c.Id)).ToList();
                Ids = partialPaymentRef.Where(s => s.DocumentType == DocumentTypes.CI).Select(s => s.DocumentId).ToList();
                var cashInvoices = context.CashInvoice.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && Ids.Contains(c.Id)).ToList();
                Ids = partialPaymentRef.Where(s => s.DocumentType == DocumentTypes.RC).Select(s => s.DocumentId).ToList();
                var reciepts = context.Receipt.AsNoTracking().Where(c => c.CompanyId == _currentProfile.Company.Id && !c.IsDelete && Ids.Contains(c.Id)).ToList();
                // The Mongo ids come from the billing notes, invoices, supplier invoices and
                // receipts, and all the bodies are fetched in one call.
                var mongoIds = billingNotes.Select(d => new ObjectId(d.DocumentId)).Concat(invoices.Select(d => new ObjectId(d.DocumentId))).Concat(supplierInvoices.Select(d => new ObjectId(d.DocumentId))).Concat(reciepts.Select(d => new ObjectId(d.DocumentId))).ToList();
                var _mongoList = _mongoHandler.FindDocuments(mongoIds);
                _documentListModel.List.ToList().ForEach(doc =>
                {
                    // Only IV and WT rows get a new body. First throws if the row's DocumentId is
                    // not among the loaded Mongo ids.
                    if (doc.Current.DocumentType == DocumentTypes.IV)
                    {
                        var billingnote = _mongoList.First(s => s.Id.ToString() == doc.Current.DocumentId).As<MongoDocument>();
                        foreach (var product in billingnote.ProductItems)
                        {
                            // Each product's quotationOverPaidAmount is read from the loaded Mongo
                            // document whose id equals the product's quotationId.
                            product.quotationOverPaidAmount = _mongoList.Where(s => s.Id.ToString() == product.quotationId).As<QuotationDocument>().OverPaidAmount;
                        }
                        doc.CurrentJson = billingnote;
                    }
                    else if (doc.Current.DocumentType == DocumentTypes.WT)
                    {
                        var supplierInvoice = _mongoList.First(s => s.Id.ToString() == doc.Current.DocumentId).As<MongoDocument>();
                        foreach (var product in supplierInvoice.ProductItems)
                        {
                            product.quotationOverPaidAmount = _mongoList.Where(s => s.Id.ToString() == product.quotationId).As<QuotationDocument>().OverPaidAmount;
                        }
                        doc.CurrentJson = supplierInvoice;
                    }
                });
                // Entries are de-duplicated by DocumentId, RefDocumentId and DocumentSerial, and
                // the first of each group is kept.
                partialRefs = partialRefs.GroupBy(c => new { c.DocumentId, c.RefDocumentId, c.DocumentSerial })
                    .Select(c => c.First()).ToList();
            }
            // Only for QT, and only when exactly one to-me reference exists. Old partials are
            // added when the page has a migrated QT in status Accepted, Cancel, Rejected or
            // Completed.
            if (docRefToMe.Count() == 1 && _documentType == DocumentTypes.QT)
            {
                List<int> qtStatusList = new List<int>() { QuotationStatus.Accepted.GetHashCode(), QuotationStatus.Cancel.GetHashCode(), QuotationStatus.Rejected.GetHashCode(), QuotationStatus.Completed.GetHashCode() };
                var isMigrate = _documentListModel.List.Where(l => l.Current.DocumentType == DocumentTypes.QT && qtStatusList.Contains(l.Current.StatusInt) && l.Current.IsMigrate).ToList();
                if (isMigrate != null && isMigrate.Count() > 0)
                {
                    // isMigrate is not empty here, so the page has at least one row and
                    // DocumentIds[0] exists. Only the first page document's old partials are read.
                    var oldPartials = GetOldPartial(DocumentIds[0]);
                    if (oldPartials != null && oldPartials.Count() > 0)
                    {
                        partialRefs.AddRange(oldPartials);
                    }
                }
            }
            else if (_documentType == DocumentTypes.IV || _documentType == DocumentTypes.WT)
            {
                // For IV and WT, and only for companies marked for migration: when the page holds
                // QT rows outside the four closed statuses, serial references from partial
                // quotations are added to docRefToMe.
                if (_currentProfile.CompanyMigrations.IsMigration())
                {
                    var qt = new List<int>()
                    {
                        QuotationStatus.Accepted.GetHashCode(), QuotationStatus.Cancel.GetHashCode(),
                        QuotationStatus.Rejected.GetHashCode(), QuotationStatus.Completed.GetHashCode()
                    };

                    var dmList = _documentListModel.List.Where(x => !qt.Contains(x.Current.StatusInt) && x.Current.DocumentType == DocumentTypes.QT);
                    if (dmList != null && dmList.Any())
                    {
                        var partialDocumentSerial = GetDocumentSerialFromPartialQT(DocumentIds);
                        if (partialDocumentSerial != null && partialDocumentSerial.Count() > 0)
                        {
                            docRefToMe.AddRange(partialDocumentSerial);
                        }
                    }
                }
            }
            // Serials of documents that can be deleted are looked up once and shared by all rows.
            var deletableDocumentSerails = GetLatestDocument();

            object chartOfAccounts = null;
            // The chart-of-accounts child nodes are loaded only for CB pages and stay null
            // otherwise.
            if (_documentType == DocumentTypes.CB)
            {
                chartOfAccounts = _chartOfAccountLogic.GetChildNode();
            }

            var bankAccounts = new List<Data.BankAccount>();
            // Only rows that implement IPayableDocument and have a BankAccountId contribute. The
            // accounts are loaded for the current company only.
            var bankAccountIds = _documentListModel.List.Where(c => c.Current is IPayableDocument && ((IPayableDocument)c.Current).BankAccountId != null).Select(c => ((IPayableDocument)c.Current).BankAccountId.Value).ToList();
            bankAccounts = context.BankAccount.Where(b => b.CompanyId == _currentProfile.Company.Id && bankAccountIds.Contains(b.Id)).ToList();

            List<long> pettyCashIds = new List<long>();
            // Each payment-method id list takes a row only when the row implements that interface,
            // its MethodPayment equals that method, and its id is set. A cheque row therefore adds
            // nothing to the petty cash list.
            pettyCashIds = _documentListModel.List.Where(c =>
              c.Current is IPayablePettyCashDocument && ((IPayablePettyCashDocument)c.Current).MethodPayment == PaymentMethod.PettyCash && ((IPayablePettyCashDocument)c.Current).PettyCashId != null
          ).Select(c => ((IPayablePettyCashDocument)c.Current).PettyCashId.Value).ToList();

            List<long> chequeIds = new List<long>();
            chequeIds = _documentListModel.List.Where(c =>
              c.Current is IPayableChequePaidDocument && ((IPayableChequePaidDocument)c.Current).MethodPayment == PaymentMethod.Cheque && ((IPayableChequePaidDocument)c.Current).ChequeId != null
          ).Select(c => ((IPayableChequePaidDocument)c.Current).ChequeId.Value).ToList();

            List<long> creditCardIds = new List<long>();
            creditCardIds = _documentListModel.List.Where(c =>
              c.Current is IPayableCreditCardPaidDocument && ((IPayableCreditCardPaidDocument)c.Current).MethodPayment == PaymentMethod.CreditCard && ((IPayableCreditCardPaidDocument)c.Current).CreditCardId != null
          ).Select(c => ((IPayableCreditCardPaidDocument)c.Current).CreditCardId.Value).ToList();

            List<long> otherChannelIds = new List<long>();
            otherChannelIds = _documentListModel.List.Where(c =>
              c.Current is IPayableOtherChannelDocument && ((IPayableOtherChannelDocument)c.Current).MethodPayment == PaymentMethod.OtherChannel && ((IPayableOtherChannelDocument)c.Current).OtherChannelId != null
          ).Select(c => ((IPayableOtherChannelDocument)c.Current).OtherChannelId.Value).ToList();

            // Each set of ids is loaded with a company filter, so ids from another company return
            // nothing.
            var pettyCashes = context.PettyCash.Where(b => b.CompanyId == _currentProfile.Company.Id && pettyCashIds.Contains(b.Id)).ToList();

            var cheques = context.Cheque.Where(b => b.CompanyId == _currentProfile.Company.Id && chequeIds.Contains(b.Id)).ToList();

            var creditCards = context.CreditCard.Where(b => b.CompanyId == _currentProfile.Company.Id && creditCardIds.Contains(b.Id)).ToList();

            var otherChannels = context.OtherChannels.Where(b => b.CompanyId == _currentProfile.Company.Id && otherChannelIds.Contains(b.Id)).ToList();

            ChequeDefaultBehaviors chequeDefaultBehaviors = ChequeDefaultBehaviors.Default(_currentProfile.Company.Id);

            List<long> chequeStatusIds = new List<long>();
            List<IDocumentTransactionView> paymentProcessDetail = null;
            List<DocumentTransactionView> chequePaymentContraView = null;
            string chequeDocumentSerialFormat = null;
            // On CB pages with custom document models, the payment transaction views, cheque
            // contra views, selected status ids and cheque serial format are filled; otherwise
            // they stay null.
            if (_searchQuery.CustomDocumentModels != null && _searchQuery.CustomDocumentModels.Count() > 0 && _documentType == DocumentTypes.CB)
            {
                // Transactions are read for the page's root documents. The join keeps only those
                // whose RootDocumentId is a page row id and gives one view per matching pair.
                paymentProcessDetail = _documentTransactionRepository.FindByRootDocuments(_documentListModel.List.Select(c => c.Current.Id).ToArray())
                  .Join(_documentListModel.List, t => t.RootDocumentId, d => d.Current.Id, (t, d) =>
                  {
                      return new DocumentTransactionView
                      {
                          Id = t.Id,
                          CreatedAt = t.CreatedAt,
                          RootDocumentId = t.RootDocumentId,
                          ReferenceId = t.ReferenceId,
                          ReferenceDocumentNo = t.ReferenceDocumentNo,
                          ReferenceType = t.ReferenceType,
                          ReferenceAmount = t.ReferenceAmount,
                          BankFeeAmount = t.BankFeeAmount,
                          VatAmount = t.VatAmount,
                          WhtAmount = t.WhtAmount,
                          Adjustments = t.Adjustments,
                          OverpaidAmount = t.OverpaidAmount,
                          PaymentAmount = t.PaymentAmount,
                          DepositAmount = t.DepositAmount,
                          WithdrawalAmount = t.WithdrawalAmount,
                          GoodsBillAmount = t.GoodsBillAmount,
                          EPaymentFee = t.EPaymentFee
                      };
                  }).Cast<IDocumentTransactionView>().ToList();

                // Contra views are kept only for this page's cheque ids and only when their status
                // is not "PX".
                chequePaymentContraView = _documentTransactionRepository.FindChequePaymentContraViews().Where(c => chequeIds.Contains(c.ReferenceId) && !c.DocumentStatus.Equals("PX")).ToList();
                // Transactions that reference the page's cheques with reference type Cheque are
                // mapped to views and appended after the contra views.
                var chequeIdDocumentTransactionViews = _documentTransactionRepository.FindByReferenceIdAndReferenceType(chequeIds.ToArray(), ReferenceType.Cheque).Select(c => new DocumentTransactionView
                {
                    Id = c.Id,
                    ReferenceId = c.ReferenceId,
                    RootDocumentId = c.RootDocumentId,
                    DocumentDate = c.DocumentDate,
                    EvenType = c.EvenType,
                    PaymentAmount = c.PaymentAmount,
                    DepositAmount = c.DepositAmount,
                    WithdrawalAmount = c.WithdrawalAmount,
                    AccountCode = c.AccountCode,
                    AccountName = c.AccountName,
                    AccountCycle = c.AccountCycle,
                    BankId = c.BankId,
                    BankAccountId = c.BankAccountId,
                    BankAccountNumber = c.BankAccountNumber,
                    BankAccountName = c.BankAccountName,
                    ChequeNo = c.ChequeNo,
                    ChequeDate = c.ChequeDate,
                    CreatedAt = c.CreatedAt,
                    OutstandingAmount = c.OutstandingAmount,
                    DocumentStatus = c.DocumentStatus,
                    DueDate = c.DueDate
                }).ToList();

                chequePaymentContraView.AddRange(chequeIdDocumentTransactionViews);
                // Each custom document model value is cast to long and used as a cheque status id.
                chequeStatusIds = _searchQuery.CustomDocumentModels.Select(s => (long)s).ToList();
                chequeDocumentSerialFormat = _currentProfile.Company.ChequeDocumentFormat;
            }

            // On CB pages, open cheque payments for the page's cheques are added as outstanding
            // views. The chain goes from NotComplete references to the cheques (CQ), through the
            // CP documents that made them, to the NotComplete references those CP documents make.
            if (chequeIds.Count() > 0 && _documentType == DocumentTypes.CB)
            {
                var refToMeForCheque = _documentReferenceService.GetRefDocs(chequeIds.ToArray(), DocumentTypes.CQ).Where(c => c.Status == DocumentReferenceStatus.NotComplete).ToList();

                var chequePaymentIds = refToMeForCheque.Where(c => c.DocumentType == DocumentTypes.CP).Select(c => c.DocumentId).ToList();

                var docRefByMeForCheque = _documentReferenceService.GetDocs(chequePaymentIds.ToArray(), DocumentTypes.CP).Where(c => c.Status == DocumentReferenceStatus.NotComplete).ToList();

                if (docRefByMeForCheque.Count() > 0)
                {
                    var docRefByMeDocumentIds = docRefByMeForCheque.Select(d => d.DocumentId).ToArray();
                    var chequePayments = _chequePaymentService.Find(docRefByMeDocumentIds).ToList();
                    var chequeDocRefMeIds = refToMeForCheque.Select(c => c.Id).ToArray();
                    // Relation rows are read by the ids of the cheque-to-me references. Only those
                    // with a ChequePaymentId, a Normal payment, and a relation that is NotComplete
                    // or Completed are kept.
                    var chequePaidRelationWiths = _chequePaidRelationWithRepository.FindByChequePaidRelationId(chequeDocRefMeIds).Where(c=> c.ChequePaymentId != null ).ToList();
                    chequePaidRelationWiths = chequePaidRelationWiths.Where(c => c.ChequePayment != null && c.ChequePayment.Status == DocumentStatus.Normal && c.ChequePaidRelation != null &&
                      (c.ChequePaidRelation.Status == DocumentReferenceStatus.NotComplete || c.ChequePaidRelation.Status == DocumentReferenceStatus.Completed))
                      .ToList();
                    // Without custom document models the list is still null at this point, so it
                    // is created here before appending.
                    if (chequePaymentContraView == null)
                    {
                        chequePaymentContraView = new List<DocumentTransactionView>();
                    }
                    // For each cheque payment, only the first matching relation's Amount counts,
                    // and 0 is used when none exists. A payment is added only when that amount is
                    // below the cheque amount.
                    chequePaymentContraView.AddRange(from cheque in chequePayments
                                                     let chequePaidRelationWith = chequePaidRelationWiths.FirstOrDefault(c => c.ChequePaymentId == cheque.NumericalId)
                                                     let amount = chequePaidRelationWith?.Amount ?? 0
                                                     where amount < cheque.Amount
                                                     select new DocumentTransactionView
                                                     {
                                                         // PaymentAmount is amount minus cheque amount, so it
                                                         // is negative. Example: a 1000 cheque with 400
                                                         // related gives PaymentAmount -600, WithdrawalAmount
                                                         // 1000 and OutstandingAmount 1000. Status maps
                                                         // Normal to "N", Cancelled to "X" and anything else
                                                         // to null.
                                                         ReferenceId = ReferenceConverter.FromCheque(cheque.ChequeId),
                                                         RootDocumentId = cheque.VendorId,
                                                         DocumentDate = cheque.DocumentDate,
                                                         EvenType = (int)EvenType.WithdrawOut,
                                                         PaymentAmount = amount - cheque.Amount,
                                                         DepositAmount = 0,
                                                         WithdrawalAmount = cheque.Amount,
                                                         AccountCode = cheque.BankAccount != null && cheque.BankAccount.ChartOfAccount != null ? cheque.BankAccount.ChartOfAccount.AccountCode : null,
                                                         AccountName = cheque.BankAccount != null && cheque.BankAccount.ChartOfAccount != null ? cheque.BankAccount.ChartOfAccount.Name : null,
                                                         AccountCycle = cheque.BankAccount != null && cheque.BankAccount.ChartOfAccount != null ? cheque.BankAccount.ChartOfAccount.Cycle : (AccountCycle?)null,
                                                         BankId = cheque.BankId,
                                                         BankAccountId = cheque.BankAccountId,
                                                         BankAccountNumber = cheque.BankAccount != null ? cheque.BankAccount.Number : null,
                                                         BankAccountName = cheque.BankAccount != null ? cheque.BankAccount.Name : null,
                                                         ChequeNo = cheque.ChequeNo,
                                                         ChequeDate = cheque.ChequeDate,
                                                         CreatedAt = cheque.CreatedAt,
                                                         OutstandingAmount = cheque.Amount,
                                                         DocumentStatus = cheque.Status == DocumentStatus.Normal ? "N" : cheque.Status == DocumentStatus.Cancelled ? "X" : null
                                                     });
                }
            }

            if (chequePaymentContraView != null && chequePaymentContraView.Count() > 0)
            {
                // References are kept when at least one of their views has a non-zero fee, VAT,
                // WHT, adjustment, overpaid, goods-bill or e-payment amount, or any payment,
                // deposit or withdrawal amount that is set. Every view of a kept reference stays,
                // including its views that do not pass.
                var chequeIdGroup = chequePaymentContraView.Where(c => (c.BankFeeAmount != null && c.BankFeeAmount.Value != 0) ||
            (c.VatAmount != null && c.VatAmount.Value != 0) ||
            (c.WhtAmount != null && c.WhtAmount.Value != 0) ||
            (c.Adjustments != null && c.Adjustments.Value != 0) ||
            (c.OverpaidAmount != null && c.OverpaidAmount.Value != 0) ||
            (c.PaymentAmount != null) ||
            (c.DepositAmount != null) ||
            (c.WithdrawalAmount != null) ||
            (c.GoodsBillAmount != null && c.GoodsBillAmount.Value != 0) ||
            (c.EPaymentFee != null && c.EPaymentFee.Value != 0)).Select(s => s.ReferenceId).ToList();
                chequePaymentContraView = chequePaymentContraView.Where(c => chequeIdGroup.Contains(c.ReferenceId)).ToList();
            }

            // The total counts the statuses StatusIntFoCalTotalSum names (voids left out); the sum
            // adds its filters to a copy of the query.
            var totalQuery = new DocumentQuery { Filter = new List<FilterOptions>(_searchQuery.Filter ?? new List<FilterOptions>()), Range = _searchQuery.Range, Year = _searchQuery.Year, Month = _searchQuery.Month, Day = _searchQuery.Day, StartDate = _searchQuery.StartDate, EndDate = _searchQuery.EndDate };
            // TotalValue comes from the Elastic summary only when no query was given; otherwise
            // the page model's value is used. Each row runs its own ProductItem query, filtered by
            // WithholdingTaxItemIds and the row's id, and reloads all BankLocation rows. All other
            // arguments are shared by every row.
            var result = new DocumentListResult
            {
                CurrentPage = _documentListModel.CurrentPage,
                Total = _documentListModel.Total,
                TotalValue = _queryableDoc == null ? _GetDocumentSummaryWithElastic(totalQuery) : _documentListModel.TotalValue,
                List = _documentListModel.List.Select(s => _toDocumentResult(
                    banks,
                    s.CurrentJson,
                    s.Current,
                    isPartialQT,
                    partialPaymentRef,
                    inVoiceRefByMe,
                    docRefToMe,
                    otherRefs,
                    suplierInVoiceRefToMe,
                    context.ProductItem.Where(c => _searchQuery.WithholdingTaxItemIds.Contains(c.ProductItemId) && c.DocumentId == s.Current.Id).ToList(),
                    qtMongoDoc,
                    qtSqlDoc,
                    bankAccounts,
                    deletableDocumentSerails,
                    chartOfAccounts,
                    pettyCashes,
                    cheques,
                    creditCards,
                    otherChannels,
                    _currentProfile.Company.CompanyPreferences,
                    partialRefs,
                    payAmtBox,
                    batchTaxFilingRefToMe,
                    paymentProcessDetail,
                    chequePaymentContraView,
                    context.BankLocation.ToList(),
                    chequeDefaultBehaviors,
                    chequeStatusIds
                    )).ToList(),
                IsDB = _isDB
            };
            // Catalogue data is applied only when the Product custom model is requested. It uses
            // the product items already built into the result rows.
            if (_searchQuery.CustomDocumentModels != null && _searchQuery.CustomDocumentModels.Count() > 0)
            {
                if (_searchQuery.CustomDocumentModels.Where(c => c == CustomDocumentModel.Product).Count() > 0)
                {
                    // Items are de-duplicated with ProductItemEqualityComparer, and items with no
                    // Id are skipped before the products are loaded in one call.
                    var productItemIds = result.List.SelectMany(s => ((DocumentResult)s).ProductItems).Distinct(new ProductItemEqualityComparer()).ToList().Where(s => s.Id != null).Select(s => s.Id.Value).ToList();
                    if (productItemIds != null && productItemIds.Count > 0)
                    {
                        var productInDB = _productService.FindList(productItemIds).ToList();

                        result.List.Select(s => (DocumentResult)s).ToList().ForEach(documentResult =>
                        {
                            bool isVatInclusive = documentResult.IsVatInclusive;
                            documentResult.ProductItems.ForEach(item =>
                            {
                                if (item.Id != null)
                                {
                                    var product = productInDB.FirstOrDefault(c => c.Id == item.Id);
                                    if (product != null)
                                    {
                                        // A non-empty BuyDescription replaces the item
                                        // description. The price comes from BuyPriceWithVat for
                                        // VAT-inclusive documents and from BuyPrice otherwise, and
                                        // a missing price gives 0.
                                        item.Description = !string.IsNullOrEmpty(product.BuyDescription) ? product.BuyDescription : item.Description;
                                        if (isVatInclusive)
                                        {
                                            item.PricePerUnit = product.BuyPriceWithVat.HasValue ? product.BuyPriceWithVat.Value : 0.0M;
                                        }
                                        else
                                        {
                                            item.PricePerUnit = product.BuyPrice.HasValue ? product.BuyPrice.Value : 0.0M;
                                        }
                                    }
                                }
                            });
                        });
                    }
                }
            }
            // The page rows were already changed in place by the steps above, and the result holds
            // the built rows, totals and the IsDB flag.
            return result;
        }
        #endregion
    }
}
