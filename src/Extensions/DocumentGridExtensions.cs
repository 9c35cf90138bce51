/*
 * Turns a loaded document model, a typed entity plus its Mongo document, into one grid row for
 * list views. The main ToGridRecord clones the Mongo document into a result type picked by the
 * document's kind and copies identity, status and reference data. It then adds, in order:
 * partial-payment rows, fields specific to tax, expense or other documents, payment-channel
 * details for payable documents, and chart-of-account labels for expense items. Last come the
 * action sheet, the delete permission, and supplier-invoice and batch-tax-filing data. Helper
 * checks compare the values saved on the document with the current contact and company to flag
 * changes. Further overloads build rows for payroll headers, payroll detail lines and supplier
 * invoices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces.Document;
using Dallanix.Logic.MigrateProject.Extensions;
using Dallanix.Logic.Models;
using Document = Dallanix.Data.Models.Mongo.MongoDocument;

namespace Dallanix.Logic.Extensions
{

    public static class DocumentGridExtensions
    {
        /// <summary>
        /// The caller preloads every lookup list: references, partials, banks, accounts, cheques,
        /// cards, petty cash, other channels and charts. This method only filters them in memory by
        /// the document's id. docRefToMe, docRefByMe and deletableIds are enumerated without a null
        /// check, so callers pass empty lists. Most of the optional trailing lists are skipped when
        /// null. The order of the sections matters: later steps read fields that earlier steps set,
        /// such as the reference lists, StatusString and the partial rows.
        /// </summary>
        public static IDocumentResult ToGridRecord<TDocument, TMongoDocument>(
            this IDocumentModel<TDocument, TMongoDocument> docModel,
            List<DocumentReference> docRefToMe, List<DocumentReference> docRefByMe, List<Bank> banks,
            List<BankAccount> bankAccounts, List<long> deletableIds, ICurrentProfile currentProfile, List<DocumentReference> otherRefs,
            List<PartialReference> partialRefs, IMongoDocument qtMongoDocPartial = null, IList<ChartOfAccount> charts = null, List<SupplierInvoice> suplierInVoiceRefToMe = null, List<BatchTaxFiling> batchTaxFilingRefToMe = null, List<PettyCash> pettyCashes = null, List<Cheque> cheques = null, List<CreditCard> creditCards = null, List<OtherChannels> otherChannels = null)
            where TDocument : IDocument
            where TMongoDocument : IMongoDocument
        {
            // Stays null unless one of the three type checks below matches, and every assignment
            // after them needs a non-null result. A document must therefore be payable, or have a
            // Document or TaxDocument as its Mongo form.
            IDocumentResult documentGrid = null;
            var document = docModel.Current;
            // Current is the typed entity used for business fields. CurrentJson is the Mongo
            // document whose values the clone copies into the result.
            var mongoDocument = docModel.CurrentJson;

            //=====
            // Clone class and Casting class
            //=====
            if (docModel.Current is IPayableDocument)
            {
                // The payable check runs first, so a payable document whose Mongo form is also a
                // Document still gets PayableDocumentResult. The later casts to
                // PayableDocumentResult in the payment and expense sections depend on this order.
                documentGrid = mongoDocument.CloneAndUpCast<PayableDocumentResult>();
            }
            else if (docModel.CurrentJson is Document)
            {
                // Documents that are not payable and have a plain Mongo Document become
                // DocumentResult. Only a TaxDocument yields TaxDocumentResult, which the
                // withholding-tax section casts to.
                documentGrid = mongoDocument.CloneAndUpCast<DocumentResult>();
            }
            else if (docModel.CurrentJson is TaxDocument)
            {
                documentGrid = mongoDocument.CloneAndUpCast<TaxDocumentResult>();
            }

            //=====
            // Assign properties
            //=====
            documentGrid.DocumentType = document.GetDocumentType();
            // These identity and status fields overwrite whatever the clone copied, so the entity,
            // not the Mongo form, is the source for them.
            documentGrid.RecordId = document.Id;
            documentGrid.ContactId = document.ContactId;
            // Keeps only references whose ReferenceId is this document, meaning documents that
            // point at it. An empty match becomes null on the next line, and the payable section
            // later tests for null rather than empty.
            documentGrid.ReferencedToMe = docRefToMe.Where(j => j.ReferenceId == document.Id).ToList();
            documentGrid.ReferencedToMe = documentGrid.ReferencedToMe.Count() == 0 ? null : documentGrid.ReferencedToMe;
            // The mirror filter keeps references this document makes, matched on DocumentId. It is
            // also normalised to null when empty, so both lists are either null or non-empty.
            documentGrid.ReferencedByMe = docRefByMe.Where(j => j.DocumentId == document.Id).ToList();
            documentGrid.ReferencedByMe = documentGrid.ReferencedByMe.Count() == 0 ? null : documentGrid.ReferencedByMe;
            documentGrid.Status = document.StatusInt;
            documentGrid.DocumentSerial = document.DocumentSerial;
            documentGrid.IsReCalculate = document.IsReCalculate;

            //Set value for migrate project
            documentGrid.IsDelete = document.IsDelete;
            documentGrid.DocumentSerialNoPrefix = document.DocumentSerialNoPrefix;
            documentGrid.DocumentCreatedOn = document.CreatedOn;
            documentGrid.IsMigrate = document.IsMigrate;
            // Only for a company in migration: stores the migration time and uses the stored
            // TotalAfterDiscount when it is non-zero, otherwise derives it. Example: Value 1070
            // with non-inline VAT 70 gives 1000. With inline VAT, InlineVatValue is subtracted
            // instead, and a null VATValue counts as 0.
            if (currentProfile.CompanyMigrations.IsMigration())
            {
                documentGrid.MigrationCreatedOn = currentProfile.CompanyMigrations.ModifiedOn;
                documentGrid.TotalAfterDiscount = document.TotalAfterDiscount != decimal.Zero
                    ? document.TotalAfterDiscount
                    : document.IsInlineVat
                        ? document.Value - document.InlineVatValue
                        : document.Value - (document.VATValue ?? 0);
            }

            // The contact-change flag, group and address are set only when a contact is linked.
            // Without one, the change type below gets default(DateTime) as the contact time, which
            // no document date precedes, so the contact side is never flagged.
            if (document.Contact != null)
            {
                // Besides comparing, this check fills an empty shipping address, office phone and
                // fax on the row from the contact. It must run before anything reads those fields.
                documentGrid.ContactStateChange = _checkContactStateChange(documentGrid, document.Contact);
                documentGrid.ContactGroup = document.Contact.ContactGroup;
                documentGrid.ContactOriginAddress = document.Contact.AddressLocal;
            }

            var company = currentProfile.Company;
            // Compares the company values saved on the Mongo document with the profile's current
            // company and returns true when any of them differ.
            documentGrid.CompanyStateChange = _checkCompanyStateChange(mongoDocument, company);

            // A side counts as changed only when it differs and was also modified after the
            // document. Both flags must be computed before this call.
            documentGrid.DocumentContactCompanyChangeType = _checkDocumentContactCompanyChangeType(document.ModifiedOn,
                document.Contact?.ModifiedOn ?? default(DateTime),
                company.ModifiedOn, documentGrid.ContactStateChange, documentGrid.CompanyStateChange);

            //=====
            // Partial Reference
            //=====
            if (documentGrid.DocumentType == DocumentTypes.Quotation ||
                documentGrid.DocumentType == DocumentTypes.CashInvoice ||
                documentGrid.DocumentType == DocumentTypes.BillingNote ||
                documentGrid.DocumentType == DocumentTypes.DepositInvoice ||
                documentGrid.DocumentType == DocumentTypes.Receipt)
            {
                // IsDeposit applies only to quotations. The other four types in this group get
                // null so the grid leaves it out.
                documentGrid.IsDeposit = documentGrid.DocumentType == DocumentTypes.Quotation
                    ? (document as Quotation).IsDeposit
                    : (bool?)null;

                // Holds the source of the manual partial row added further down. For child
                // documents it is the optional parent snapshot; for a quotation it is the
                // quotation's own Mongo document.
                Document lastPartialManualHistory = null;
                // Billing notes, deposit invoices, cash invoices and receipts are children of a
                // parent, so they take this branch. Within this group only quotations reach the
                // else branch, as the parent side.
                if (IsPartialsFromQt(documentGrid, document) || IsPartialsFromInv(documentGrid, document))
                {
                    // The parent id comes from the first partial reference whose child is this
                    // document. With none, qtId is the default value, and the sibling filter below
                    // matches against that value.
                    var qtId = partialRefs.Where(i => i.DocumentId == document.Id).Select(i => i.RefDocumentId)
                        .FirstOrDefault();

                    // Siblings are the parent's other children, excluding this document, so the
                    // row shows the parent's other partial payments next to its own.
                    documentGrid.PartialReference = partialRefs
                        .Where(j => j.RefDocumentId == qtId && j.DocumentId != document.Id).ToList();

                    // Tax credit notes whose parent is this document itself are appended, so
                    // credit-note partials appear alongside the siblings.
                    var partialByRef = partialRefs.Where(j =>
                            j.PartialPaymentMethod == PartialPaymentMethod.TaxCreditNote && j.RefDocumentId == document.Id)
                        .ToList();
                    if (partialByRef.Count > 0)
                    {
                        documentGrid.PartialReference.AddRange(partialByRef);
                    }

                    // Sorting is by the serial string, so the order is by characters and not by
                    // number. For example, a serial ending in 10 sorts before one ending in 9 when
                    // the prefixes match.
                    documentGrid.PartialReference =
                        documentGrid.PartialReference.OrderBy(a => a.DocumentSerial).ToList();

                    // With no parent snapshot passed, lastPartialManualHistory stays null and no
                    // manual row is added for a child document.
                    if (qtMongoDocPartial != null)
                    {
                        lastPartialManualHistory = (Document)qtMongoDocPartial;
                    }

                    // Only these three child types can carry a deposit list taken from the parent,
                    // and only when their deposit setting refers to a quotation.
                    var partialByQtList = new List<DocumentTypes>
                    {
                        DocumentTypes.CashInvoice, DocumentTypes.BillingNote, DocumentTypes.DepositInvoice
                    };
                    var docQt = mongoDocument as Document;
                    // The Mongo form is read as Document for its deposit type. The deposit list is
                    // filled only for the ReferQT setting; any other setting leaves
                    // DepositReference as cloned.
                    if (partialRefs != null && partialByQtList.Contains(documentGrid.DocumentType) && docQt.DepositDocumentType.HasValue && docQt.DepositDocumentType.Value == DepositDocumentType.ReferQT)
                    {
                        // Deposit list: the parent's Invoice-type references, ordered by serial.
                        // It uses the same parent id found from this document's own partial link.
                        documentGrid.DepositReference = partialRefs.Where(i =>
                            i.RefDocumentId == qtId && i.Type == DocumentReferenceTypes.Invoice).OrderBy(j => j.DocumentSerial).ToList();
                    }
                }
                else
                {
                    // Parent side, reached only by quotations: their partials are every reference
                    // whose parent is this quotation. The null-conditional makes a null
                    // partialRefs give a null list here.
                    documentGrid.PartialReference = partialRefs?.Where(j => j.RefDocumentId == document.Id)
                        .OrderBy(j => j.DocumentSerial).ToList();
                    // A quotation keeps its manual partial values on its own Mongo document, so
                    // that document is the source for the manual row.
                    lastPartialManualHistory = (Document)(IMongoDocument)docModel.CurrentJson;

                    // The quotation's deposit list holds the cash invoices and invoices issued
                    // from it, ordered by serial.
                    documentGrid.DepositReference = partialRefs.Where(j =>
                            j.RefDocumentId == document.Id &&
                            (j.Type == DocumentReferenceTypes.CashInvoice || j.Type == DocumentReferenceTypes.Invoice))
                        .OrderBy(j => j.DocumentSerial).ToList();

                    if (documentGrid.DepositReference != null)
                    {
                        // If a cash invoice is among them, the first Quotation-type reference
                        // whose parent is that cash invoice is appended. This reaches one level
                        // further down the chain.
                        var depFirst = documentGrid.DepositReference.Where(j =>
                            j.Type == DocumentReferenceTypes.CashInvoice);

                        if (depFirst != null && depFirst.Count() > 0)
                        {
                            var second = partialRefs.Where(j => j.Type == DocumentReferenceTypes.Quotation && j.RefDocumentId == depFirst.FirstOrDefault().DocumentId);

                            if (second != null && second.Count() > 0)
                            {
                                documentGrid.DepositReference.Add(second.FirstOrDefault());
                            }
                        }
                    }
                }

                // Uses GetHashCode on the enum values, which gives an int-backed enum's numeric
                // value, so these can be compared with StatusInt.
                var statusPartial = new List<int>
                {
                    QuotationStatus.PartialsPaid.GetHashCode(),
                    QuotationStatus.PartialsRemaining.GetHashCode()
                };

                // A migrated quotation in a partials-paid or partials-remaining status, with at
                // least one partial reference, qualifies for the remaining-balance row built
                // below.
                var isMigratePartialqt = (documentGrid.DocumentType == DocumentTypes.Quotation && statusPartial.Contains(document.StatusInt) && document.IsMigrate &&
                                           partialRefs.Count() > 0);

                // A recorded manual date adds one extra row with serial "-", id 0 and status 0. It
                // carries the manual percent, amount, grand total and VAT, each 0 when missing,
                // and is flagged IsManual so it is never taken for a real document. The payment
                // method falls back to partials-by-percent.
                if (lastPartialManualHistory != null && lastPartialManualHistory.PartialManualDate.HasValue)
                {
                    documentGrid.PartialReference.Add(new PartialReference()
                    {
                        DocumentDate = lastPartialManualHistory.PartialManualDate ?? (isMigratePartialqt ? document.ModifiedOn : DateTime.Now),
                        DocumentSerial = "-",
                        DocumentStatus = 0,
                        DocumentId = 0,
                        PartialPaymentMethod = document.PartialPaymentMethod ?? PartialPaymentMethod.PartialsByPercent,
                        PartialPaymentPercent = lastPartialManualHistory.PartialManualPercent ?? 0,
                        PartialPaymentAmount = lastPartialManualHistory.PartialManualAmount ?? 0,
                        Grandtotal = lastPartialManualHistory.PartialManualGrandTotal ?? 0,
                        VatValue = lastPartialManualHistory.PartialManualVatValue ?? 0,
                        IsManual = true
                    });
                }
                else if (isMigratePartialqt)
                {
                    // The migrated row is built only when the last reference for this quotation,
                    // in list order, is flagged manual.
                    var last = partialRefs.LastOrDefault(j => j.RefDocumentId == document.Id);
                    if (last != null && last.IsManual.HasValue && last.IsManual.Value)
                    {
                        // Leaves the manual entry out of a copy of this document's partials before
                        // the sums are taken. The remaining amount is therefore computed over the
                        // real partials only.
                        var realPartials = partialRefs.Where(j => j.RefDocumentId == document.Id).ToList();
                        // The filter and order match the LastOrDefault call above, so the last
                        // element is exactly that manual entry. The list holds at least that
                        // entry, so the index is never negative.
                        realPartials.RemoveAt(realPartials.Count - 1);
                        // Example: Value 1000, VAT 70, and real partials with grand totals 300 and
                        // 200 and VAT 21 and 14 give Grandtotal 500 and VatValue 35. If the manual
                        // entry's percent is 40, the remaining percent is 60, while the amount is
                        // copied from that entry unchanged.
                        var remaining = new PartialReference()
                        {
                            DocumentDate = document.ModifiedOn,
                            DocumentSerial = "-",
                            DocumentStatus = 0,
                            DocumentId = 0,
                            PartialPaymentMethod = document.PartialPaymentMethod ?? PartialPaymentMethod.PartialsByPercent,
                            PartialPaymentPercent = 100 - last.PartialPaymentPercent,
                            PartialPaymentAmount = last.PartialPaymentAmount,
                            Grandtotal = document.Value - realPartials.Sum(p => p.Grandtotal),
                            VatValue = (document.VATValue ?? 0) - realPartials.Sum(p => p.VatValue),
                            IsManual = true,
                            IsMigrate = true
                        };
                        documentGrid.PartialReference.Add(remaining);
                    }
                }
            }

            //=====
            // Assign properties
            //=====
            if (document is IGLDocument)
            {
                // Only documents that implement IGLDocument carry a rule compile status. Other
                // documents keep the cloned value.
                documentGrid.RuleCompileStatus = ((IGLDocument)docModel.Current).RuleCompileStatus;
            }

            if (document.Gallery != null)
            {
                // Each media path is the profile's media folder, then the company id, then
                // "/documents/", a type folder derived from the URL, and the URL. A URL equal to
                // its description, ignoring case, switches the segment to "/expense/". The items
                // are changed in place, so Path is also set on the entity's gallery.
                document.Gallery.Media.ToList().ForEach(d =>
                {
                    var path = currentProfile.MediaFolder + currentProfile.Company.Id + "/documents/" + Core.Util.FileUploadHelper.GetTypeFolder(Core.Util.FileUploadHelper.getMediaType(d.Url)) + d.Url;
                    if (d.Url.ToLower() == d.Description.ToLower())
                    {
                        path = path.Replace("/documents/", "/expense/");
                    }

                    d.Path = path;
                });
                // Deleted media are hidden. Ordering by OrderNumber and then Id gives a fixed
                // order when order numbers tie.
                documentGrid.Media = document.Gallery.Media.Where(m => !m.IsDeleted)
                    .OrderBy(o => o.OrderNumber).ThenBy(o => o.Id).ToList();
            }
            //===============
            // กรณี TaxDocument
            //===============
            if (documentGrid is TaxDocumentResult && document.GetType() == typeof(WithholdingTax))
            {
                // The type test uses GetType equality, so only an exact WithholdingTax, not a
                // derived type, copies these provident-fund, social-security and tax-payment
                // fields.
                var doc = document as WithholdingTax;
                ((TaxDocumentResult)documentGrid).ProvidentFundNumber = doc.ProvidentFundNumber;
                ((TaxDocumentResult)documentGrid).ProvidentFundAmount = doc.ProvidentFundAmount;
                ((TaxDocumentResult)documentGrid).SocialSecurityAmount = doc.SocialSecurityAmount;
                ((TaxDocumentResult)documentGrid).TaxPayment = doc.TaxPayment;
                ((TaxDocumentResult)documentGrid).TaxPaymentOthers = doc.TaxPaymentOthers;
            }
            //===============
            // กรณี ExpenseList
            //===============
            else if (documentGrid is DocumentResult && document.GetType() == typeof(ExpenseList))
            {
                // Each RefDocuments entry pairs an entity (Item1) with its Mongo form (Item2),
                // cast to withholding-tax types and projected into anonymous rows. WithHeldTAX
                // lists each item's tax rate. It and TotalTaxWithheld stay null when the Mongo
                // part is not a TaxDocument.
                if (document.RefDocuments != null &&
                    document.RefDocuments.Count() > 0)
                {
                    ((DocumentResult)documentGrid).RefDocuments = document.RefDocuments.Select(s =>
                        new
                        {
                            doc = s.Item1 as WithholdingTax,
                            mongo = s.Item2 as TaxDocument
                        }).Select(s => new
                    {
                        RecordId = s.doc.Id,
                        DocumentType = s.doc.GetDocumentType(),
                        DocumentSerial = s.doc.DocumentSerial,
                        PublishedOn = s.doc.PublishedOn.Date,
                        Entity = s.doc.Entity,
                        Status = (int)s.doc.Status,
                        StatusString = s.doc.Status.ToCamelize(),
                        WithHeldTAX = s.mongo?.WithholdingTaxItems?.Select(m => m.TaxRate).ToArray(),
                        AmountPaid = s.doc.Value,
                        TotalTaxWithheld = s.mongo?.TotalTaxWithheld
                    }).ToList();
                }
                ((DocumentResult)documentGrid).VatRate = document.VatRate;
                ((DocumentResult)documentGrid).InlineDiscountValue = document.InlineDiscountValue;
                ((DocumentResult)documentGrid).InlineVatValue = document.InlineVatValue;
                ((DocumentResult)documentGrid).VatValue = document.VATValue ?? 0;
                // WithHeld is read from the Mongo form, not the entity.
                var doc = mongoDocument as Document;
                ((DocumentResult)documentGrid).WithHeld = doc.WithHeld;

                // The total is read from the cloned row through its Document base type. Example:
                // total 1070 with non-inline VAT 70 gives TotalWithoutVat 1000. With inline VAT,
                // InlineVatValue is subtracted instead.
                var total = ((Document)(DocumentResult)documentGrid).Total;
                var totalWithoutVat = decimal.Zero;
                if (document.IsInlineVat)
                {
                    totalWithoutVat = total - document.InlineVatValue;
                }
                else
                {
                    totalWithoutVat = total - (document.VATValue ?? 0);
                }
                ((DocumentResult)documentGrid).TotalWithoutVat = totalWithoutVat;
                ((DocumentResult)documentGrid).PartialPaymentMethod =
                    document.PartialPaymentMethod ?? PartialPaymentMethod.PartialsByPercent;
            }
            //===============
            // กรณี รายการอื่นๆ
            //===============
            else if (documentGrid is DocumentResult)
            {
                // All other DocumentResult rows read deposit, withholding and issue-reason data
                // from the Mongo form cast to Document.
                var doc = mongoDocument as Document;
                // Deposit figures are set only for deposits that refer to a quotation or are
                // partial-by-amount, with missing amounts as 0. Other documents keep the cloned
                // deposit values.
                if (doc.DepositDocumentType.HasValue &&
                    (doc.DepositDocumentType.Value == DepositDocumentType.ReferQT ||
                    doc.DepositDocumentType.Value == DepositDocumentType.PartialsByAmountTo))
                {
                    ((DocumentResult)documentGrid).DepositAmount = doc.DepositAmount ?? 0;
                    ((DocumentResult)documentGrid).TotalAfterDeposit = doc.TotalAfterDeposit ?? 0;
                    ((DocumentResult)documentGrid).DepositDocumentSerial = doc.DepositDocumentSerial;
                }

                // Batch status is set for cumulative documents. The payable section repeats this
                // for payable cumulative documents.
                if (document is ICumulativeDocument)
                {
                    ((DocumentResult)documentGrid).IsBatchDocument = ((ICumulativeDocument)document).IsBatchDocument;
                }

                // Compares dates only. A due date of today is not overdue; yesterday's is. Without
                // a due date the cloned value stays.
                if (document.DueDate.HasValue)
                {
                    ((DocumentResult)documentGrid).OverDue = DateTime.Now.Date > document.DueDate.Value;
                }

                ((DocumentResult)documentGrid).VatRate = document.VatRate;
                ((DocumentResult)documentGrid).InlineDiscountValue = document.InlineDiscountValue;
                ((DocumentResult)documentGrid).InlineVatValue = document.InlineVatValue;
                ((DocumentResult)documentGrid).VatValue = document.VATValue ?? 0;
                ((DocumentResult)documentGrid).WithHeld = doc.WithHeld;
                ((DocumentResult)documentGrid).PartialPaymentMethod =
                    doc.PartialPaymentMethod ?? PartialPaymentMethod.PartialsByPercent;
                // The pre-VAT total is derived the same way as in the expense branch, from the
                // cloned total minus inline or regular VAT.
                var total = ((Document)(DocumentResult)documentGrid).Total;
                var totalWithoutVat = decimal.Zero;
                if (document.IsInlineVat)
                {
                    totalWithoutVat = total - document.InlineVatValue;
                }
                else
                {
                    totalWithoutVat = total - (document.VATValue ?? 0);
                }
                ((DocumentResult)documentGrid).TotalWithoutVat = totalWithoutVat;
                // Billed balance is the sum of the VAT-inclusive amounts of documents that
                // reference this quotation; unbilled is the total minus that sum. Example: total
                // 1000 with references of 300 and 200 gives billed 500 and unbilled 500.
                if (documentGrid.DocumentType == DocumentTypes.Quotation)
                {
                    ((DocumentResult)documentGrid).BilledBalance =
                        docRefToMe.Where(j => j.ReferenceId == document.Id).Sum(a => a.RefDocumentAmountWithVat);
                    ((DocumentResult)documentGrid).UnbilledBalance =
                        total - ((DocumentResult)documentGrid).BilledBalance;
                    // The quotation entity's own partial payment method replaces the value taken
                    // from the Mongo form a few lines above.
                    var quotation = document as Quotation;

                    ((DocumentResult)documentGrid).PartialPaymentMethod =
                        quotation.PartialPaymentMethod ?? PartialPaymentMethod.PartialsByPercent;
                }
                ((DocumentResult)documentGrid).IsComplieAccountingRule = false;
                // The flag is reset to false for every other document and read from the entity
                // only for billing notes.
                if (documentGrid.DocumentType == DocumentTypes.BillingNote)
                {
                    ((DocumentResult)documentGrid).IsComplieAccountingRule =
                        ((BillingNote)(IDocument)document).IsComplieAccountingRule;
                }

                // Credit and debit notes show reason text only when the code matches one of the
                // four adjust or taxation-result names, compared as strings. Any other code clears
                // both texts. For a listed code, each language falls back to the other when it is
                // blank.
                if (document.GetDocumentType() == DocumentTypes.CreditNote ||
                    document.GetDocumentType() == DocumentTypes.DebitNote)
                {
                    var issueReasonCode = new List<string>();
                    issueReasonCode.Add(IssueReasonCreditNote.Adjust.ToString());
                    issueReasonCode.Add(IssueReasonCreditNote.TaxationResult.ToString());
                    issueReasonCode.Add(IssueReasonDebitNote.Adjust.ToString());
                    issueReasonCode.Add(IssueReasonDebitNote.TaxationResult.ToString());
                    if (!issueReasonCode.Contains(doc.IssueReasonCode))
                    {
                        ((DocumentResult)documentGrid).IssueReasonText = string.Empty;
                        ((DocumentResult)documentGrid).IssueReasonTextForeign = string.Empty;
                    }
                    else
                    {
                        ((DocumentResult)documentGrid).IssueReasonText =
                            !string.IsNullOrWhiteSpace(doc.IssueReasonText)
                                ? doc.IssueReasonText
                                : doc.IssueReasonTextForeign;

                        ((DocumentResult)documentGrid).IssueReasonTextForeign =
                            !string.IsNullOrWhiteSpace(doc.IssueReasonTextForeign)
                                ? doc.IssueReasonTextForeign
                                : doc.IssueReasonText;
                    }
                }
            }

            //=====
            // Manual data
            //=====
            if (document.GetType() == typeof(ExpenseList))
            {
                // A draft expense list is shown from its own vendor fields instead of a contact.
                // It is collapsed into one product line of quantity 1, priced at the document
                // value, with the expense date as both published and due date.
                var doc = document as ExpenseList;
                if (doc.Status == ExpenseStatus.Draft)
                {
                    ((IDocumentResult)documentGrid).ContactId = doc.VendorCompanyId ?? 0;
                    ((IDocumentResult)documentGrid).ContactName = doc.VendorName;
                    ((IDocumentResult)documentGrid).ContactAddress = doc.AddressLocal;
                    ((IDocumentResult)documentGrid).ContactAddressLine2 = doc.AddressLocalLine2;
                    ((IDocumentResult)documentGrid).ContactAddressLine3 = doc.AddressLocalLine3;
                    ((IDocumentResult)documentGrid).ContactBranch = doc.Branch;
                    ((IDocumentResult)documentGrid).ContactTaxId = doc.CompanyTaxId;
                    ((IDocumentResult)documentGrid).PublishedOn = doc.ExpenseDate;
                    ((DocumentResult)documentGrid).DueDate = doc.ExpenseDate;
                    ((DocumentResult)documentGrid).UseInlineDiscount = true;
                    ((DocumentResult)documentGrid).UseInlineVat = true;

                    ((DocumentResult)documentGrid).ProductItems = new List<ProductItem>()
                    {
                        new ProductItem()
                        {
                            ExpenseDescription = doc.Description,
                            Quantity = 1,
                            PricePerUnit = doc.Value,
                            ExpenseCategoryId = doc.ExpenseCategoryId
                        }
                    };
                }

                // Sets a view type only when none is set, combining the None and DebitCredit
                // flags.
                if (((DocumentResult)documentGrid).ExpenseCategoryViewType == null)
                {
                    ((DocumentResult)documentGrid).ExpenseCategoryViewType = ExpenseCategoryViewTypes.None | ExpenseCategoryViewTypes.DebitCredit;
                }
            }

            //=====
            // Payable Document Payment Information
            //=====
            if (document is IPayableDocument)
            {
                //cast IPayableDocument TO PayableDocumentResult model
                PayableDocumentResult payableGrid = (PayableDocumentResult)documentGrid;
                // payableGrid and documentGrid refer to the same object, so every payable field
                // set below lands on the returned row.
                IPayableDocument payableDocument = (IPayableDocument)document;

                if (payableDocument is ICumulativeDocument)
                {
                    ((DocumentResult)documentGrid).IsBatchDocument = ((ICumulativeDocument)document).IsBatchDocument;
                }

                // Relies on the null-or-non-empty list from the top. The first Receipt reference
                // pointing at this record supplies the receipt id and serial.
                if (documentGrid.ReferencedToMe != null)
                {
                    var paymentReceiptRefToMe = documentGrid.ReferencedToMe.FirstOrDefault(c => c.DocumentType == DocumentTypes.Receipt && c.ReferenceId == documentGrid.RecordId);
                    if (paymentReceiptRefToMe != null)
                    {
                        payableGrid.ReceiptId = paymentReceiptRefToMe.DocumentId;
                        payableGrid.ReceiptSerial = paymentReceiptRefToMe.DocumentSerial;
                    }
                    // Cumulative items are the other references recorded against that receipt, so
                    // a receipt covering several documents lists all of them.
                    if (payableGrid.ReceiptId > 0 && otherRefs != null && otherRefs.Count() > 0)
                    {
                        var cumulativeItems = otherRefs.Where(c => c.DocumentId == payableGrid.ReceiptId && c.DocumentType == DocumentTypes.Receipt).ToList();
                        payableGrid.CumulativeItems = cumulativeItems;
                    }
                }

                // Get payable detail
                if (payableDocument.MethodPayment != null)
                {
                    // Payment details are filled only when a payment method is recorded. Otherwise
                    // the payable fields keep their cloned values.
                    payableGrid.PaymentMethod = payableDocument.MethodPayment.Value;

                    if (payableDocument.DatePayment.HasValue)
                    {
                        payableGrid.PaymentDate = payableDocument.DatePayment.Value;
                    }

                    // Null charge, deduction and remaining amounts become 0, and null deduction
                    // types become AmountValue, so the grid gets concrete values.
                    payableGrid.Charge = payableDocument.Charge ?? decimal.Zero;
                    payableGrid.Collected = payableDocument.Collected;
                    payableGrid.PaymentWithHeld = payableDocument.PaymentWithHeld;
                    payableGrid.Outstanding = payableDocument.Outstanding;
                    payableGrid.ChequeNumber = payableDocument.CheckNumber == null ? null : payableDocument.CheckNumber;
                    payableGrid.CheckDatePaid = payableDocument.CheckDatePaid == null ? (DateTime?)null : payableDocument.CheckDatePaid;
                    payableGrid.Tax = payableDocument.Tax == null ? null : payableDocument.Tax.ToString();
                    payableGrid.PaymentRemarks = document.Remarks;
                    payableGrid.CheckDatePaid = payableDocument.CheckDatePaid;

                    payableGrid.DeductionAmount = payableDocument.DeductionAmount ?? 0;
                    payableGrid.DocumentDeductionType = payableDocument.DocumentDeductionType ?? DeductionType.AmountValue;
                    payableGrid.PaymentDeductionType = payableDocument.PaymentDeductionType ?? DeductionType.AmountValue;
                    payableGrid.RemainingCollected = payableDocument.RemainingCollected ?? 0;
                    payableGrid.RemainingCollectedType = payableDocument.RemainingCollectedType;

                    // bankId receives the TryParse results. bankName collects a suffix that is
                    // appended to PaymentChannel after the switch, and only the transfer and
                    // credit-card cases set it.
                    int bankId = 0;
                    string bankName = string.Empty;

                    // Each case sets a fixed channel label and resolves linked ids to names from
                    // the preloaded lists. A break inside an inner if leaves the whole switch at
                    // once, skipping any later fallback in that case.
                    switch (payableGrid.PaymentMethod)
                    {
                        case PaymentMethod.Cash:
                            {
                                payableGrid.PaymentChannel = "เงินสด";
                                break;
                            }
                        // A linked cheque record comes first: cheque, then bank account, then
                        // bank, stopping at the first missing link with what was found so far.
                        // Every path inside that block breaks, so the CheckBankId fallback runs
                        // only when there is no cheque list, no cheque interface or no ChequeId.
                        case PaymentMethod.Cheque:
                            {
                                payableGrid.PaymentChannel = "เช็ค";
                                if (cheques != null &&
                                    document is IPayableChequePaidDocument)
                                {
                                    var payableChequeDocument = document as IPayableChequePaidDocument;
                                    if (payableChequeDocument.ChequeId != null)
                                    {
                                        var cheque = cheques.Where(c => c.Id == payableChequeDocument.ChequeId).FirstOrDefault();
                                        if (cheque == null)
                                        {
                                            break;
                                        }

                                        payableGrid.ChequeId = cheque.Id;

                                        var bankAccount = bankAccounts.Where(c => c.Id == cheque.BankAccountId).FirstOrDefault();
                                        if (bankAccount == null)
                                        {
                                            break;
                                        }

                                        var bank = banks.Where(c => c.Id == bankAccount.BankId).FirstOrDefault();
                                        payableGrid.BankAccountType = bankAccount.AccountType;
                                        payableGrid.BankAccountNumber = bankAccount.AccountNumber;

                                        if (bank == null)
                                        {
                                            break;
                                        }

                                        payableGrid.BankName = bank.Name;
                                        break;
                                    }
                                }
                                // A non-numeric CheckBankId leaves the bank fields unset. bankName
                                // is not assigned in this case, so no suffix is appended to the
                                // label.
                                if (int.TryParse(payableDocument.CheckBankId, out bankId))
                                {
                                    payableGrid.BankName = banks.Where(c => c.Id == bankId).Select(s => s.Name).FirstOrDefault();

                                    var bankAccount = bankAccounts.Where(c => c.Id == payableDocument.BankAccountId).FirstOrDefault();
                                    if (bankAccount != null)
                                    {
                                        payableGrid.BankAccountType = bankAccount.AccountType;
                                        payableGrid.BankAccountNumber = bankAccount.AccountNumber;
                                    }
                                }
                                break;
                            }
                        // TransferBankId: null adds no suffix. A numeric value is looked up as a
                        // bank id, and its name becomes both BankName and the suffix. Any other
                        // text is used as the suffix itself. Example: "12" appends " - " plus bank
                        // 12's name.
                        case PaymentMethod.BankTransfer:
                            {
                                payableGrid.PaymentChannel = payableGrid.PaymentMethod == PaymentMethod.BankTransfer ? "โอนเงิน" : "บัตรเครดิต";

                                if (payableDocument.TransferBankId == null)
                                {
                                    bankName = string.Empty;
                                }
                                else if (int.TryParse(payableDocument.TransferBankId, out bankId))
                                {
                                    bankName = banks.Where(c => c.Id == bankId).Select(s => s.Name).FirstOrDefault();

                                    var bankAccount = bankAccounts.Where(c => c.Id == payableDocument.BankAccountId).FirstOrDefault();
                                    if (bankAccount != null)
                                    {
                                        payableGrid.BankAccountType = bankAccount.AccountType;
                                        payableGrid.BankAccountNumber = bankAccount.AccountNumber;
                                    }
                                    payableGrid.BankName = bankName;
                                }
                                else
                                {
                                    bankName = payableDocument.TransferBankId;
                                }
                                break;
                            }
                        // A linked credit card comes first, supplying its id, number and its
                        // bank's name. Every path inside that block breaks, so the TransferBankId
                        // handling below runs only without a card list, card interface or
                        // CreditCardId.
                        case PaymentMethod.CreditCard:
                            {
                                payableGrid.PaymentChannel = payableGrid.PaymentMethod == PaymentMethod.BankTransfer ? "โอนเงิน" : "บัตรเครดิต";

                                if (creditCards != null &&
                                    document is IPayableCreditCardPaidDocument)
                                {
                                    var payableCreditCardIdDocument = document as IPayableCreditCardPaidDocument;
                                    if (payableCreditCardIdDocument.CreditCardId != null)
                                    {
                                        var creditCard = creditCards.Where(c => c.Id == payableCreditCardIdDocument.CreditCardId).FirstOrDefault();
                                        if (creditCard == null)
                                        {
                                            break;
                                        }

                                        payableGrid.CreditCardId = creditCard.Id;
                                        payableGrid.CreditCardNumber = creditCard.CardNumber;

                                        var bank = banks.Where(c => c.Id == creditCard.BankId).FirstOrDefault();
                                        if (bank == null)
                                        {
                                            break;
                                        }

                                        payableGrid.BankName = bank.Name;
                                        break;
                                    }
                                }

                                // Same TransferBankId rules as the bank-transfer case: a number is
                                // looked up as a bank, and other text is used as given.
                                if (payableDocument.TransferBankId == null)
                                {
                                    bankName = string.Empty;
                                }
                                else if (int.TryParse(payableDocument.TransferBankId, out bankId))
                                {
                                    bankName = banks.Where(c => c.Id == bankId).Select(s => s.Name).FirstOrDefault();

                                    var bankAccount = bankAccounts.Where(c => c.Id == payableDocument.BankAccountId).FirstOrDefault();
                                    if (bankAccount != null)
                                    {
                                        payableGrid.BankAccountType = bankAccount.AccountType;
                                        payableGrid.BankAccountNumber = bankAccount.AccountNumber;
                                    }
                                    payableGrid.BankName = bankName;
                                }
                                else
                                {
                                    bankName = payableDocument.TransferBankId;
                                }
                                break;
                            }
                        // When the list is supplied, the document is cast directly to
                        // IPayablePettyCashDocument, so a petty-cash payment requires the document
                        // to implement it. An unmatched id leaves the petty-cash fields unset.
                        case PaymentMethod.PettyCash:
                            {
                                if (pettyCashes != null)
                                {
                                    var payablePettyCashDocument = (IPayablePettyCashDocument)document;
                                    var pettyCash = pettyCashes.Where(c => c.Id == payablePettyCashDocument.PettyCashId).FirstOrDefault();
                                    if (pettyCash != null)
                                    {
                                        payableGrid.PettyCashId = pettyCash.Id;
                                        payableGrid.PettyCashName = pettyCash.Name;
                                    }
                                }
                                break;
                            }
                        case PaymentMethod.Other:
                            {
                                if (otherChannels != null)
                                {
                                    // Same rule for other channels: a direct cast to
                                    // IPayableOtherChannelDocument, then the channel's id, name
                                    // and channel text copied when found.
                                    var payableOtherChannelDocument = (IPayableOtherChannelDocument)document;
                                    var otherChannel = otherChannels.Where(c => c.Id == payableOtherChannelDocument.OtherChannelId).FirstOrDefault();
                                    if (otherChannel != null)
                                    {
                                        payableGrid.OtherChannelId = otherChannel.Id;
                                        payableGrid.OtherChannelName = otherChannel.Name;
                                        payableGrid.OtherChannelPaymentChannel = otherChannel.Channel;
                                    }
                                }
                                break;
                            }
                        // PayPal, VisaMaster and COD set nothing, so PaymentChannel keeps whatever
                        // the clone carried.
                        case PaymentMethod.Paypal:
                            {
                                break;
                            }
                        case PaymentMethod.VisaMaster:
                            {
                                break;
                            }
                        case PaymentMethod.Cod:
                            {
                                break;
                            }
                    }

                    // Only a non-blank suffix is appended, as " - name", so cash and cheque labels
                    // stay plain.
                    if (!string.IsNullOrWhiteSpace(bankName))
                    {
                        payableGrid.PaymentChannel += " - " + bankName;
                    }

                    documentGrid = payableGrid;
                }
            }

            // Writes the filtered lists, with empty lists turned into null, back onto the entity.
            // The action sheet call below reads them from there.
            document.ReferencedByMe = documentGrid.ReferencedByMe;
            document.ReferencedToMe = documentGrid.ReferencedToMe;

            if (!string.IsNullOrWhiteSpace(mongoDocument.Remarks))
            {
                // HTML line breaks saved in the remarks become newlines for the grid. Blank
                // remarks keep the cloned value.
                documentGrid.Remarks = mongoDocument.Remarks.Replace("<br/>", "\n");
            }

            // Runs for exact ExpenseList documents when charts are supplied, and requires the row
            // to be a PayableDocumentResult. Each product item's debit and credit account ids
            // become "code / name" labels. Example: code 5100 with local name Rent gives "5100 /
            // Rent".
            if (document.GetType() == typeof(ExpenseList) && charts != null)
            {
                foreach (ProductItem productItem in ((PayableDocumentResult)documentGrid).ProductItems)
                {
                    // The lookup builds a temporary ProductItem that holds only the chart fields.
                    // Only the first match is used, and an id with no chart leaves the item's
                    // fields unchanged.
                    var debitList = charts.Where(chart => chart.Id == productItem.ExpenseDebitId).Select(chart => new ProductItem()
                    {
                        ExpenseDebitId = chart.Id,
                        ExpenseDebitCode = chart.Code,
                        ExpenseDebitNameForeign = chart.NameForeign,
                        ExpenseDebitNameLocal = chart.NameLocal
                    }).ToList();
                    var creditList = charts.Where(chart => chart.Id == productItem.ExpenseCreditId).Select(chart => new ProductItem()
                    {
                        ExpenseCreditId = chart.Id,
                        ExpenseCreditCode = chart.Code,
                        ExpenseCreditNameForeign = chart.NameForeign,
                        ExpenseCreditNameLocal = chart.NameLocal
                    }).ToList();

                    if (creditList.FirstOrDefault() != null)
                    {
                        var credit = creditList.FirstOrDefault();
                        productItem.ExpenseCreditId = credit.ExpenseCreditId;
                        productItem.ExpenseCreditCode = credit.ExpenseCreditCode;
                        // The foreign label falls back to the local name when the chart has no
                        // foreign name. The local label always uses the local name.
                        if (!string.IsNullOrEmpty(credit.ExpenseCreditNameForeign))
                        {
                            productItem.ExpenseCreditNameForeign = credit.ExpenseCreditCode + " / " +
                                                                   credit.ExpenseCreditNameForeign;
                        }
                        else
                        {
                            productItem.ExpenseCreditNameForeign = credit.ExpenseCreditCode + " / " +
                                                                   credit.ExpenseCreditNameLocal;
                        }

                        productItem.ExpenseCreditNameLocal =
                            credit.ExpenseCreditCode + " / " + credit.ExpenseCreditNameLocal;
                    }

                    if (debitList.FirstOrDefault() != null)
                    {
                        var debit = debitList.FirstOrDefault();
                        productItem.ExpenseDebitId = debit.ExpenseDebitId;
                        productItem.ExpenseDebitCode = debit.ExpenseDebitCode;
                        if (!string.IsNullOrEmpty(debit.ExpenseDebitNameForeign))
                        {
                            productItem.ExpenseDebitNameForeign = debit.ExpenseDebitCode + " / " +
                                                                  debit.ExpenseDebitNameForeign;
                        }
                        else
                        {
                            productItem.ExpenseDebitNameForeign = debit.ExpenseDebitCode + " / " +
                                                                  debit.ExpenseDebitNameLocal;
                        }

                        productItem.ExpenseDebitNameLocal =
                            debit.ExpenseDebitCode + " / " + debit.ExpenseDebitNameLocal;
                    }

                    // An item whose debit code counts as fixed-asset and that has a UUID marks
                    // both itself and the whole row as an asset expense. A single such item is
                    // enough to set the row flag.
                    if (FixedAssetExtensions.IsFixedAssetCOACode(productItem.ExpenseDebitCode) &&
                        !string.IsNullOrEmpty(productItem.ExpenseItemUUID))
                    {
                        documentGrid.IsAssetExpenseItem = true;
                        productItem.IsAssetExpenseItem = true;
                    }
                }
            }

            // The action sheet sets StatusString, and the delete check reads it next, so these
            // calls must stay in this order. The references passed are copies of the lists just
            // written back.
            _handleActionSheet(ref documentGrid, currentProfile, document, mongoDocument, document.ReferencedByMe?.ToList(), document.ReferencedToMe?.ToList());
            _handleDeleteDocument(ref documentGrid, document, deletableIds);
            _convertStringToProtectedString(ref documentGrid);

            // A null inventory flag counts as false.
            if (document is IPartialWithUpdateInventory)
            {
                ((DocumentResult)documentGrid).IsPartialWithUpdateInventory =
                    ((IPartialWithUpdateInventory)document).IsPartialWithUpdateInventory ?? false;
            }

            // Partial-by-quantity documents expose their original totals, with each null value
            // given as 0.
            if (document is IPartialByQuantity)
            {
                var documentQty = ((IPartialByQuantity)document);
                ((DocumentResult)documentGrid).PartialOriginalSubTotal = documentQty.PartialOriginalSubTotal ?? 0;
                ((DocumentResult)documentGrid).PartialOriginalDiscountAmount = documentQty.PartialOriginalDiscountAmount ?? 0;
                ((DocumentResult)documentGrid).PartialOriginalDiscount = documentQty.PartialOriginalDiscount ?? 0;
                ((DocumentResult)documentGrid).PartialOriginalDiscountPercentage = documentQty.PartialOriginalDiscountPercentage ?? 0;
                ((DocumentResult)documentGrid).PartialOriginalTotalAfterDiscount = documentQty.PartialOriginalTotalAfterDiscount ?? 0;
                ((DocumentResult)documentGrid).PartialOriginalGrandTotal = documentQty.PartialOriginalGrandTotal ?? 0;
            }

            // Child documents using partial-by-quantity: for each product, the quantities of
            // matching items (same Id and No) across the sibling partials are summed. Remaining is
            // PartialTotal minus that sum. Example: PartialTotal 10 with siblings of 3 and 4
            // leaves 3.
            if (IsPartialsFromQt(documentGrid, document) && document.PartialPaymentMethod == PartialPaymentMethod.PartialsByQuantity)
            {
                foreach (ProductItem product in ((DocumentResult)documentGrid).ProductItems)
                {
                    decimal quantity = 0;
                    foreach (PartialReference p in documentGrid.PartialReference)
                    {
                        if (p.ProductItems != null)
                        {
                            var findDocProduct =
                                p.ProductItems.Where(cItem => cItem.Id == product.Id && cItem.No == product.No)
                                    .FirstOrDefault();
                            if (findDocProduct != null)
                            {
                                quantity += findDocProduct.Quantity;
                            }
                        }
                    }
                    product.PartialRemaining = (product.PartialTotal ?? 0) - quantity;
                }
            }
            else if (documentGrid.DocumentType == DocumentTypes.Quotation)
            {
                // For a quotation, remaining is the ordered quantity minus the quantities billed
                // in its partials when it uses partial-by-quantity and has partials. Otherwise it
                // equals the full quantity. Example: quantity 10 with partials of 2 and 5 leaves
                // 3.
                foreach (ProductItem product in ((DocumentResult)documentGrid).ProductItems)
                {
                    decimal quantity = 0;
                    if (documentGrid.PartialReference != null && documentGrid.PartialReference.Count > 0 && document.PartialPaymentMethod == PartialPaymentMethod.PartialsByQuantity)
                    {
                        foreach (PartialReference p in documentGrid.PartialReference)
                        {
                            if (p.ProductItems != null)
                            {
                                var findDocProduct =
                                    p.ProductItems.Where(cItem => cItem.Id == product.Id && cItem.No == product.No)
                                        .FirstOrDefault();
                                if (findDocProduct != null)
                                {
                                    quantity += findDocProduct.Quantity;
                                }
                            }
                        }
                    }
                    product.PartialRemaining = (product.Quantity) - quantity;
                }
            }

            // Supplier invoices attached to this record are turned into rows. Each one shares this
            // document's status, vatable amount and VAT amount, with a null status as None.
            if (suplierInVoiceRefToMe != null && docModel.Current is IHasSupplierInvoice)
            {
                ((DocumentResult)documentGrid).SupplierInvoices = suplierInVoiceRefToMe.ToGridRecord
                (
                    documentGrid.RecordId,
                    documentGrid.DocumentType,
                    ((IHasSupplierInvoice)docModel.Current).SupplierInvoiceStatus ??
                    SupplierInvoiceStatus.None,
                    ((DocumentResult)documentGrid).VatableAmount,
                    document.VatAmount ?? 0,
                    currentProfile
                );

                ((DocumentResult)documentGrid).SupplierInvoiceStatus = ((IHasSupplierInvoice)docModel.Current).SupplierInvoiceStatus ??
                                       SupplierInvoiceStatus.None;
            }

            // IsBatchTaxFilingCreated is set whenever the list is supplied. Finding the filing
            // adds its claim date and number and also locks the row against deletion, overriding
            // the delete check made earlier.
            if (batchTaxFilingRefToMe != null && docModel.Current is IBatchTaxFilingItem)
            {
                ((DocumentResult)documentGrid).IsBatchTaxFilingCreated = ((IBatchTaxFilingItem)docModel.Current).BatchTaxFilingId.HasValue;
                if (((DocumentResult)documentGrid).IsBatchTaxFilingCreated)
                {
                    var batchTaxFilling = batchTaxFilingRefToMe.Where(c => c.Id == ((IBatchTaxFilingItem)docModel.Current).BatchTaxFilingId.Value).FirstOrDefault();
                    if (batchTaxFilling != null)
                    {
                        ((DocumentResult)documentGrid).BatchTaxFilingClaimDate = batchTaxFilling.ClaimDate;
                        ((DocumentResult)documentGrid).BatchTaxFilingNo = batchTaxFilling.No;
                        ((DocumentResult)documentGrid).IsDelete = false;
                        ((DocumentResult)documentGrid).AllowDelete = false;
                    }
                }
            }

            return documentGrid;
        }

        /// <summary>
        /// Decided by the row's type alone: the child types whose partials come from a parent
        /// quotation.
        /// </summary>
        private static bool IsPartialsFromQt<TDocument>(IDocumentResult documentGrid,
            TDocument document) where TDocument : IDocument
        {
            return documentGrid.DocumentType == DocumentTypes.BillingNote ||
                documentGrid.DocumentType == DocumentTypes.DepositInvoice ||
                documentGrid.DocumentType == DocumentTypes.CashInvoice;
        }

        /// <summary>
        /// Receipts are the child type whose partials come from a parent invoice.
        /// </summary>
        private static bool IsPartialsFromInv<TDocument>(IDocumentResult documentGrid,
            TDocument document) where TDocument : IDocument
        {
            return documentGrid.DocumentType == DocumentTypes.Receipt;
        }

        /// <summary>
        /// An empty deletableIds list allows deletion of any document. Otherwise a document needs a
        /// serial prefix that is in the list. Either way, a status in the list below blocks
        /// deletion. Example: ids {5}, prefix 5, status Draft is allowed, while status Paid is
        /// blocked.
        /// </summary>
        private static void _handleDeleteDocument(ref IDocumentResult documentGrid, IDocument document,
            List<long> deletableIds)
        {
            if (deletableIds.Count() == 0)
            {
                documentGrid.AllowDelete = true;
            }
            else
            {
                if (document.DocumentSerialNoPrefix.HasValue)
                {
                    documentGrid.AllowDelete = deletableIds.Contains(document.DocumentSerialNoPrefix.Value);
                }
                else
                {
                    documentGrid.AllowDelete = false;
                }
            }

            var statusNoDelete = new List<string>()
            {
                "InvoiceDelivered",
                "Void",
                "InvoiceReceived",
                "ApprovedAndProcessed",
                "Rejected",
                "Paid",
                "Received",
                "Processed",
                "Approved",
                "Delivered",
                "BillingNotePartials",
                "BillingNotePartialsProcessed",
                "InvoicePartials",
                "InvoicePartialsProcessed",
                "CashInvoicePartials",
                "ReceiptPartials",
                "CashInvoicePartialsProcessed",
                "Deposited"
            }.Select(s => s.ToLower()).ToList();

            // The match ignores case and needs StatusString to be set, either by the action sheet
            // or by the clone.
            if (statusNoDelete.Contains(documentGrid.StatusString.ToLower()))
            {
                documentGrid.AllowDelete = false;
            }
        }

        /// <summary>
        /// A side is flagged only when it differs and was changed after the document. Example:
        /// document modified on day 1, contact changed on day 3 and differing, company unchanged
        /// gives Contact. Both sides give Both, and neither gives NotBoth.
        /// </summary>
        public static DocumentContactCompanyChangeType _checkDocumentContactCompanyChangeType(
            DateTime documentModifiedOn, DateTime contactModifiedOn, DateTime companyModifiedOn, bool contactStateChange,
            bool companyStateChange)
        {
            var isContactModifiedOn = documentModifiedOn < contactModifiedOn && contactStateChange;
            var isCompanyModifiedOn = documentModifiedOn < companyModifiedOn && companyStateChange;

            if (isContactModifiedOn && isCompanyModifiedOn)
            {
                return DocumentContactCompanyChangeType.Both;
            }
            else if (isContactModifiedOn)
            {
                return DocumentContactCompanyChangeType.Contact;
            }
            else if (isCompanyModifiedOn)
            {
                return DocumentContactCompanyChangeType.Company;
            }
            else
            {
                return DocumentContactCompanyChangeType.NotBoth;
            }
        }

        /// <summary>
        /// Returns true when the contact values saved on the row no longer match the current
        /// contact. It also fills the row's empty shipping address, office phone and fax from the
        /// contact.
        /// </summary>
        public static bool _checkContactStateChange(IDocumentResult documentGrid, Contact contact)
        {

            var documentBranch = documentGrid.ContactBranch == null ? string.Empty : documentGrid.ContactBranch?.Trim();
            // The contact's branch is the branch name plus a space and the branch code, trimmed,
            // so it lines up with how a row stores a combined branch.
            var contactBranch = ((contact.Branch == null ? string.Empty : contact.Branch) + (contact.BranchCode == null ? string.Empty : " " + contact.BranchCode)).Trim();

            // "00000" is removed from both sides before comparing. Example: row "Main 00000"
            // against contact branch "Main" with code "00000" reduces both to "Main", so they
            // match. All-empty branches also match.
            var totalState = documentBranch.Replace("00000", string.Empty).Trim() ==
                             contactBranch.Replace("00000", string.Empty).Trim() ||
                             (string.IsNullOrEmpty(documentGrid.ContactBranch) &&
                             string.IsNullOrEmpty(contact.Branch) && string.IsNullOrEmpty(contact.BranchCode));

            // For migrated receivable invoices, email, contact person, mobile number and contact
            // code are not compared. Null and empty count as equal in these checks.
            if (!documentGrid.IsMigrate || documentGrid.DocumentType != DocumentTypes.ReceivableInvoice)
            {
                totalState = totalState &&
                             (documentGrid.ContactEmail == null ? string.Empty : documentGrid.ContactEmail) ==
                             (contact.Email == null ? string.Empty : contact.Email);
                totalState = totalState &&
                             (documentGrid.ContactPerson == null ? string.Empty : documentGrid.ContactPerson) ==
                             (contact.ContactPerson == null ? string.Empty : contact.ContactPerson);
                // The row's ContactNumber is compared with the contact's Phone2; the office number
                // is compared with Phone1 further down.
                totalState = totalState &&
                             (documentGrid.ContactNumber == null ? string.Empty : documentGrid.ContactNumber) ==
                             (contact.Phone2 == null ? string.Empty : contact.Phone2);
                totalState = totalState &&
                             (documentGrid.ContactCode == null ? string.Empty : documentGrid.ContactCode) ==
                             (contact.ContactCode == null ? string.Empty : contact.ContactCode);
            }

            // Id, tax id and local name are compared for every document, including migrated ones.
            totalState = totalState && documentGrid.ContactId == contact.Id;

            totalState = totalState &&
                         (documentGrid.ContactTaxId == null ? string.Empty : documentGrid.ContactTaxId) ==
                         (contact.CompanyTaxId == null ? string.Empty : contact.CompanyTaxId);
            totalState = totalState &&
                         (documentGrid.ContactName == null ? string.Empty : documentGrid.ContactName) ==
                         (contact.NameLocal == null ? string.Empty : contact.NameLocal);

            // The contact's address lines are joined, split on newlines, and each piece trimmed,
            // so indents across lines vanish. Example: "12 Road\n City" becomes "12 RoadCity".
            var contactAddressLocal = string.IsNullOrEmpty(contact.AddressLocal) ? string.Empty : contact.AddressLocal;
            if (!string.IsNullOrEmpty(contact.AddressLocalLine2))
                contactAddressLocal += contact.AddressLocalLine2;
            if (!string.IsNullOrEmpty(contact.AddressLocalLine3))
                contactAddressLocal += contact.AddressLocalLine3;
            var arrContactAddressLocals = contactAddressLocal != null
                ? contactAddressLocal.Split(new[] { "\n" }, StringSplitOptions.None)
                : string.Empty.Split(new[] { "\n" }, StringSplitOptions.None);

            contactAddressLocal = string.Empty;
            foreach (var str in arrContactAddressLocals)
            {
                contactAddressLocal += str.Trim();
            }

            contactAddressLocal = contactAddressLocal.Trim().Replace("\n", string.Empty).Replace("\r", string.Empty);

            var contactAddress = string.IsNullOrEmpty(documentGrid.ContactAddress)
                ? string.Empty
                : documentGrid.ContactAddress;

            // The row side is only trimmed at the ends and stripped of CR and LF. "12 Road\nCity"
            // matches the example above, but "12 Road \nCity" keeps its inner space and differs.
            if (documentGrid.ContactAddressLine2 != null)
                contactAddress += documentGrid.ContactAddressLine2;
            if (documentGrid.ContactAddressLine3 != null)
                contactAddress += documentGrid.ContactAddressLine3;

            contactAddress = contactAddress != null
                ? contactAddress.Trim().Replace("\n", string.Empty).Replace("\r", string.Empty)
                : string.Empty;

            totalState = totalState && contactAddress == contactAddressLocal;

            //Fix no default shipping address
            if (string.IsNullOrEmpty(documentGrid.ContactShippingAddress))
            {
                // An empty shipping address on the row is filled from the contact and does not
                // count as a change. A filled one must match the contact exactly.
                documentGrid.ContactShippingAddress = contact.ShippingAddress;
            }
            else
            {
                totalState = totalState && documentGrid.ContactShippingAddress == contact.ShippingAddress;
            }

            //Fix no default for phone office
            if (string.IsNullOrEmpty(documentGrid.ContactNumberOffice))
            {
                // Office phone and fax follow the same rule: fill when empty, otherwise compare
                // with Phone1 or Fax.
                documentGrid.ContactNumberOffice = contact.Phone1;
            }
            else
            {
                totalState = totalState && documentGrid.ContactNumberOffice == contact.Phone1;
            }

            //Fix no default for fax
            if (string.IsNullOrEmpty(documentGrid.ContactFax))
            {
                documentGrid.ContactFax = contact.Fax;
            }
            else
            {
                totalState = totalState && documentGrid.ContactFax == contact.Fax;
            }

            // The flag is inverted, so true means at least one compared field differs.
            return !totalState;
        }

        public static bool _checkCompanyStateChange(IMongoDocument mongoDocument, Company company)
        {
            // Each company field uses plain equality with no trimming, so extra spaces or a null
            // against an empty string count as a change.
            var totalState = mongoDocument.CompanyName == company.NameLocal;
            totalState = totalState && mongoDocument.CompanyAddress == company.AddressLocal;
            totalState = totalState && mongoDocument.CompanyAddressLine2 == company.AddressLocalLine2;
            totalState = totalState && mongoDocument.CompanyAddressLine3 == company.AddressLocalLine3;
            // A branch that differs from the company's branch still passes when it equals the
            // branch code, a space and the branch. Example: code "00001" and branch "East" accept
            // "00001 East".
            if (mongoDocument.Branch != company.Branch)
            {
                totalState = totalState && mongoDocument.Branch == company.BranchCode + " " + company.Branch;
            }

            totalState = totalState && mongoDocument.CompanyNameEn == company.NameForeign;
            totalState = totalState && mongoDocument.CompanyAddressEn == company.AddressForeign;
            totalState = totalState && mongoDocument.CompanyAddressLine2En == company.AddressForeignLine2;
            totalState = totalState && mongoDocument.CompanyAddressLine3En == company.AddressForeignLine3;
            if (mongoDocument.BranchEn != company.BranchForeign)
            {
                // The foreign branch follows the same rule, but a blank foreign branch leaves the
                // code and a trailing space, such as "00001 ".
                totalState = totalState && mongoDocument.BranchEn == company.BranchCode + " " +
                             (!string.IsNullOrWhiteSpace(company.BranchForeign) ? company.BranchForeign : "");
            }

            totalState = totalState && mongoDocument.CompanyTaxId == company.CompanyTaxId;
            totalState = totalState && mongoDocument.CompanyWebsite == company.Websites;
            totalState = totalState && mongoDocument.Phone == company.Phone1;
            totalState = totalState && mongoDocument.Mobile == company.Phone2;
            totalState = totalState && mongoDocument.Fax == company.Fax;
            return !totalState;
        }

        public static void _handleActionSheet(ref IDocumentResult documentGrid, ICurrentProfile currentProfile,
            IDocument document, IMongoDocument mongoDocument, List<DocumentReference> referencedByMe,
            List<DocumentReference> referencedToMe)
        {
            // Uses exact-type matching. Each listed type gets its status as a camel-cased string
            // and an action list from its own sheet, built from the reference lists. Other types
            // keep the cloned status and actions. Only the withholding-tax sheet receives a
            // TaxDocument; the rest receive Document.
            if (document.GetType() == typeof(Quotation))
            {
                documentGrid.StatusString = ((Quotation)document).Status.ToCamelize();
                documentGrid.Actions =
                    new QuotationActionSheet(currentProfile, (Quotation)document,
                        (Document)mongoDocument, referencedByMe, referencedToMe).GetSheet();
            }
            else if (document.GetType() == typeof(BillingNote))
            {
                documentGrid.StatusString = ((BillingNote)document).Status.ToCamelize();
                documentGrid.Actions =
                    new BillingNoteActionSheet(currentProfile, (BillingNote)document,
                        (Document)mongoDocument, referencedByMe, referencedToMe).GetSheet();
            }
            else if (document.GetType() == typeof(ReceivableInvoice))
            {
                documentGrid.StatusString = ((ReceivableInvoice)document).Status.ToCamelize();
                documentGrid.Actions = new ReceivableInvoiceActionSheet(currentProfile,
                    (ReceivableInvoice)document,
                    (Document)mongoDocument, referencedByMe, referencedToMe).GetSheet();
            }
            else if (document.GetType() == typeof(Invoice))
            {
                documentGrid.StatusString = ((Invoice)document).Status.ToCamelize();
                documentGrid.Actions =
                    new InvoiceActionSheet(currentProfile, (Invoice)document, (Document)mongoDocument,
                        referencedByMe, referencedToMe).GetSheet();
            }
            else if (document.GetType() == typeof(Receipt))
            {
                documentGrid.StatusString = ((Receipt)document).Status.ToCamelize();
                documentGrid.Actions =
                    new ReceiptActionSheet(currentProfile, (Receipt)document, (Document)mongoDocument,
                        referencedByMe, referencedToMe).GetSheet();
            }
            else if (document.GetType() == typeof(PurchaseOrder))
            {
                documentGrid.StatusString = ((PurchaseOrder)document).Status.ToCamelize();
                documentGrid.Actions =
                    new PurchaseOrderActionSheet(currentProfile, (PurchaseOrder)document,
                        (Document)mongoDocument, referencedByMe, referencedToMe).GetSheet();
            }
            else if (document.GetType() == typeof(Purchase))
            {
                documentGrid.StatusString = ((Purchase)document).Status.ToCamelize();
                documentGrid.Actions =
                    new PurchaseActionSheet(currentProfile, (Purchase)document, (Document)mongoDocument,
                        referencedByMe, referencedToMe).GetSheet();
            }
            else if (document.GetType() == typeof(CreditNote))
            {
                documentGrid.StatusString = ((CreditNote)document).Status.ToCamelize();
                documentGrid.Actions =
                    new CreditNoteActionSheet(currentProfile, (CreditNote)document, (Document)mongoDocument,
                        referencedByMe, referencedToMe).GetSheet();
            }
            else if (document.GetType() == typeof(DebitNote))
            {
                documentGrid.StatusString = ((DebitNote)document).Status.ToCamelize();
                documentGrid.Actions =
                    new DebitNoteActionSheet(currentProfile, (DebitNote)document, (Document)mongoDocument,
                        referencedByMe, referencedToMe).GetSheet();
            }
            else if (document.GetType() == typeof(ExpenseList))
            {
                documentGrid.StatusString = ((ExpenseList)document).Status.ToCamelize();
                documentGrid.Actions =
                    new ExpenseActionSheet(currentProfile, (ExpenseList)document, (Document)mongoDocument,
                        referencedByMe, referencedToMe).GetSheet();
            }
            else if (document.GetType() == typeof(WithholdingTax))
            {
                documentGrid.StatusString = ((WithholdingTax)document).Status.ToCamelize();
                documentGrid.Actions =
                    new WithholdingTaxActionSheet(currentProfile, (WithholdingTax)document,
                        (TaxDocument)mongoDocument, referencedByMe, referencedToMe).GetSheet();
            }
            else if (document.GetType() == typeof(CashInvoice))
            {
                documentGrid.StatusString = ((CashInvoice)document).Status.ToCamelize();
                documentGrid.Actions =
                    new CashInvoiceActionSheet(currentProfile, (CashInvoice)document,
                        (Document)mongoDocument, referencedByMe, referencedToMe).GetSheet();
            }

            // A profile holding the ArchievDocument permission gets an empty action list,
            // replacing any sheet built above.
            if (currentProfile.HasPermission(ModulePermissionAdvance.ArchievDocument))
            {
                documentGrid.Actions = new List<KeyValuePair<string, int>>();
            }
        }

        /// <summary>
        /// Builds a row for one employee's payroll line, cloned from an empty Document so no saved
        /// document values carry over.
        /// </summary>
        public static IDocumentResult ToGridRecord(this PayrollDetail document)
        {
            PayableDocumentResult documentGrid = new Document().CloneAndUpCast<PayableDocumentResult>();
            documentGrid.DocumentType = DocumentTypes.Payroll;
            documentGrid.RecordId = document.Id;
            documentGrid.Status = document.StatusInt;
            documentGrid.DocumentSerial = string.Empty;
            documentGrid.ContactName = GetEmployeeName(document);
            // Sums the earnings, advance and social security, subtracts other deductions, and
            // rounds to a whole number with midpoints away from zero. Example: 1234.5 becomes
            // 1235.
            documentGrid.Total = Math.Round(document.Salary + document.Overtime + document.Commission + document.Bonus + document.Allowance + document.Cola + document.MedicalExpense + document.Accommodation + document.DirectorRemuneration + document.OtherAddition + document.Advance + document.SocialSecurityValue - document.OtherDeduction, MidpointRounding.AwayFromZero);
            // This replaces the StatusInt set above with the parent payroll's status. The parent's
            // DatePayment must have a value, because Value is read without a check.
            documentGrid.Status = document.Payroll.Status.GetHashCode();
            documentGrid.StatusString = document.Payroll.Status.ToCamelize();
            documentGrid.DueDate = document.Payroll.DatePayment.Value;

            return documentGrid;
        }

        public static IDocumentResult ToGridRecord(this Payroll document)
        {
            // Builds a row for a whole payroll run, using its net total and its start and end
            // dates as published and reference dates.
            PayableDocumentResult documentGrid = new Document().CloneAndUpCast<PayableDocumentResult>();

            documentGrid.DocumentType = DocumentTypes.Payroll;
            documentGrid.RecordId = document.Id;
            documentGrid.Status = document.StatusInt;
            documentGrid.DocumentSerial = string.Empty;
            // Rounds to two decimals with midpoints away from zero. Example: 10.005 becomes 10.01.
            // DatePayment must have a value.
            documentGrid.Total = Math.Round(document.NetTotal, 2, MidpointRounding.AwayFromZero);
            documentGrid.Status = document.Status.GetHashCode();
            documentGrid.StatusString = document.Status.ToCamelize();
            documentGrid.PaymentDate = document.DatePayment.Value;
            documentGrid.PublishedOn = document.StartDate;
            documentGrid.ReferenceDate = document.EndDate;

            return documentGrid;
        }

        /// <summary>
        /// With a Thai UI culture the local first and last name is used. Any other culture uses the
        /// foreign first and last name when a foreign first name exists. The two-letter language
        /// code is parsed as a CultureType ignoring case, so Enum.Parse throws for a language the
        /// enum lacks.
        /// </summary>
        public static string GetEmployeeName(PayrollDetail payrollDetailGrid)
        {
            var name = payrollDetailGrid.EmployeeFirstName + " " + payrollDetailGrid.EmployeeLastName;
            if ((CultureType)System.Enum.Parse(typeof(CultureType), Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToUpper(), true) == CultureType.Thai)
            {
                return name;
            }
            else
            {
                if (!string.IsNullOrEmpty(payrollDetailGrid.EmployeeFirstNameForeign))
                {
                    return payrollDetailGrid.EmployeeFirstNameForeign + " " +
                           payrollDetailGrid.EmployeeLastNameForeign;
                }

                return name;
            }
        }

        public static void _convertStringToProtectedString(ref IDocumentResult documentGrid)
        {
        }

        /// <summary>
        /// Keeps the supplier invoices linked to the given document id and type. Each result takes
        /// the passed status, total and VAT rather than its own figures.
        /// </summary>
        public static List<SupplierInvoiceResult> ToGridRecord(this List<SupplierInvoice> docModel, long documentId, DocumentTypes documentType, SupplierInvoiceStatus status,  decimal total, decimal vatValue, ICurrentProfile currentProfile)
        {
            var current = docModel.Where(doc => doc.ReferenceDocumentId == documentId && doc.ReferenceDocumentType == documentType);
            var docDatas = current.Select(s =>
            {
                var medias = new List<Media>();
                if (s.Gallery != null)
                {
                    s.Gallery.Media.ToList().ForEach(d =>
                    {
                        // The media path always starts with "/documents/images/". A URL equal to
                        // its description switches the folder to "/expense/", and a ".pdf" URL
                        // switches "/images/" to "/pdfs/". Example: "scan.pdf" ends in
                        // "/documents/pdfs/scan.pdf".
                        var path = currentProfile.MediaFolder + currentProfile.Company.Id + "/documents/images/" + d.Url;
                        if (d.Url.ToLower() == d.Description.ToLower())
                        {
                            path = path.Replace("/documents/", "/expense/");
                        }

                        if (d.Url.ToLower().EndsWith(".pdf"))
                        {
                            path = path.Replace("/images/", "/pdfs/");
                        }

                        d.Path = path;
                    });

                    medias = s.Gallery.Media.Where(m => !m.IsDeleted).OrderBy(o => o.OrderNumber)
                        .ThenBy(o => o.Id).Select(m =>
                        {
                            // Clears each returned media item's Gallery link in place, so the
                            // entity's media objects change too.
                            m.Gallery = null;
                            return m;
                        }).ToList();
                }

                return new SupplierInvoiceResult()
                {
                    Id = s.Id,
                    CompanyId = s.CompanyId,
                    Status = status,
                    ContactName = s.ContactName,
                    ContactBranch = s.ContactBranch,
                    ContactTaxId = s.ContactTaxId,
                    CreatedOn = s.CreatedOn,
                    ModifiedOn = s.ModifiedOn,
                    DocumentDate = s.DocumentDate,
                    DocumentSerial = s.DocumentSerial,
                    GalleryId = s.GalleryId,
                    ReferenceDocumentId = s.ReferenceDocumentId,
                    ReferenceDocumentType = s.ReferenceDocumentType,
                    Media = medias,
                    Total = total,
                    VatValue = vatValue
                };
            });

            // ToList runs the query here, so the path and gallery changes to the media are applied
            // once, at this point.
            return docDatas.ToList();
        }
    }
}
