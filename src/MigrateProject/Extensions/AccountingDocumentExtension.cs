/*
 * Converts migrated AccountingDocument rows into DocumentModel pairs and builds Thai and English
 * voucher descriptions from those pairs. Each pair joins a typed IDocument with the MongoDocument
 * whose Id matches the row's MongoId. The single-document ToModel wraps its input in a one-item
 * list, picks the concrete class from DocumentType and hands off to the generic ToModel. The
 * generic ToModel copies totals, payment data, status, payment method and cross-document
 * references. The description methods read both halves of a model: Current supplies the type,
 * payment method, cheque number and references, and CurrentJson supplies the contact name, serial
 * and product items. Every text is resolved from LblMigration resources and formatted once for
 * CultureType.TH and once for CultureType.EN.
 */
using Core.Extensions;
using Dallanix.Data;
using Dallanix.Data.Extensions;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.MigrateProject.Models;
using Dallanix.Logic.MigrateProject.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using static Dallanix.Logic.Extensions.GeneralLedgerExtensions;

namespace Dallanix.Logic.MigrateProject.Extensions
{
    public static class AccountingDocumentExtension
    {
        /// <summary>
        /// Returns null for any DocumentType outside the five cases below, because documentModel
        /// keeps its initial null through the default branch. For example, DocumentTypes.Expense
        /// maps to ExpenseList and DocumentTypes.Purchases maps to Purchase.
        /// </summary>
        public static DocumentModel<IDocument, MongoDocument> ToModel(this AccountingDocument documentAccounting, List<MongoDocument> mongoDocuments)
        {
            DocumentModel<IDocument, MongoDocument> documentModel = null;
            // The generic overload only works on lists, so the document is wrapped here and its
            // single result is taken back out with FirstOrDefault.
            var docs = new List<AccountingDocument>
                {
                    documentAccounting
                };
            switch (documentAccounting.DocumentType)
            {
                case DocumentTypes.Invoice:
                    documentModel = ToModel<Invoice>(docs, mongoDocuments).FirstOrDefault();
                    break;
                case DocumentTypes.Receipt:
                    documentModel = ToModel<Receipt>(docs, mongoDocuments).FirstOrDefault();
                    break;
                case DocumentTypes.PurchaseOrder:
                    documentModel = ToModel<PurchaseOrder>(docs, mongoDocuments).FirstOrDefault();
                    break;
                case DocumentTypes.Purchases:
                    documentModel = ToModel<Purchase>(docs, mongoDocuments).FirstOrDefault();
                    break;
                case DocumentTypes.Expense:
                    documentModel = ToModel<ExpenseList>(docs, mongoDocuments).FirstOrDefault();
                    break;
                default:
                    break;
            }

            return documentModel;
        }

        /// <summary>
        /// Returns one model per input row, in input order, each with a fresh T as Current. The
        /// status and payment-method switch further down keys on T's own GetDocumentType rather
        /// than on doc.DocumentType, so the raw doc.Status is read as T's status enum.
        /// </summary>
        public static List<DocumentModel<IDocument, MongoDocument>> ToModel<T>(this List<AccountingDocument> documentAccounting, List<MongoDocument> mongoDocuments) where T : IDocument, new()
        {
            return documentAccounting.Select((doc) =>
            {
                // The match compares the Mongo Id's string form with doc.MongoId, and the first
                // match wins if there are duplicates. The matched record supplies ContactId and
                // the inline discount and VAT flags, and it is kept as CurrentJson.
                var withhold = mongoDocuments.Where(c => c.Id.ToString() == doc.MongoId).FirstOrDefault();
                var model = new DocumentModel<IDocument, MongoDocument>();
                model.Current = new T();
                model.Current.Id = doc.DocumentId;
                model.Current.ContactId = withhold.ContactId;
                model.Current.DocumentSerial = doc.DocumentSerial;
                model.Current.Value = doc.GrandTotal;
                // Only VAT is passed through ToRounding(2) here; GrandTotal is copied as it
                // stands.
                model.Current.VATValue = doc.VatAmount.ToRounding(2);
                model.Current.PublishedOn = doc.JVIssuedDate;
                model.Current.IsInlineDiscount = withhold.UseInlineDiscount;
                model.Current.IsInlineVat = withhold.UseInlineVat;
                // A null inline discount becomes 0 instead of staying empty.
                model.Current.InlineDiscountValue = doc.InlineDiscountAmount.HasValue ? doc.InlineDiscountAmount.Value : 0.0M;
                // References start empty and are filled from the upgrade and original links below.
                // Before that, a payable document with a payment date gets that date, plus
                // collected and fees rounded to 2 places, the withheld amount (0 when null) and
                // AccountNumber as its cheque number. Without a payment date, collected, withheld
                // and charge are all set to 0.
                model.Current.DocumentReferences = new List<DocumentReference>();


                //payment
                if (model.Current is IPayableDocument && doc.PaymentDate.HasValue)
                {
                    (model.Current as IPayableDocument).DatePayment = doc.PaymentDate.Value;
                    (model.Current as IPayableDocument).Collected = doc.Collected.ToRounding(2);
                    (model.Current as IPayableDocument).PaymentWithHeld = doc.PaymentWithheldAmount.HasValue ? doc.PaymentWithheldAmount.Value : 0M;
                    (model.Current as IPayableDocument).Charge = doc.Fees.HasValue ? doc.Fees.Value.ToRounding(2) : 0M;
                    (model.Current as IPayableDocument).CheckNumber = doc.AccountNumber;
                }
                else
                {
                    ((IPayableDocument)model.Current).Collected = 0M;
                    ((IPayableDocument)model.Current).PaymentWithHeld = 0M;
                    ((IPayableDocument)model.Current).Charge = 0M;
                }

                // Status and payment method are copied as plain integer casts onto the enums of
                // this document type, so the source numbers must already match those enum values.
                // Any type outside the five cases leaves both unset.
                switch (model.Current.GetDocumentType())
                {
                    case DocumentTypes.Invoice:
                        ((Invoice)model.Current).Status = (InvoiceStatus)doc.Status;
                        ((Invoice)model.Current).MethodPayment = (PaymentMethod)doc.PaymentMethod;
                        break;
                    case DocumentTypes.Receipt:
                        ((Receipt)model.Current).Status = (ReceiptStatus)doc.Status;
                        ((Receipt)model.Current).MethodPayment = (PaymentMethod)doc.PaymentMethod;
                        break;
                    case DocumentTypes.PurchaseOrder:
                        ((PurchaseOrder)model.Current).Status = (PurchaseOrderStatus)doc.Status;
                        ((PurchaseOrder)model.Current).MethodPayment = (PaymentMethod)doc.PaymentMethod;
                        break;
                    case DocumentTypes.Purchases:
                        ((Purchase)model.Current).Status = (PurchaseStatus)doc.Status;
                        ((Purchase)model.Current).MethodPayment = (PaymentMethod)doc.PaymentMethod;
                        break;
                    case DocumentTypes.Expense:
                        ((ExpenseList)model.Current).Status = (ExpenseStatus)doc.Status;
                        ((ExpenseList)model.Current).MethodPayment = (PaymentMethod)doc.PaymentMethod;
                        break;
                }

                // For upgrade links, doc fills the Reference fields and each upgraded document
                // fills the Document fields. A row with three upgrades therefore adds three
                // entries, all sharing doc's id, serial, type and status as the reference side.
                if (doc.UpgradeDocuments != null)
                {
                    doc.GetUpgradeDocuments().ForEach((upgradeDoc) => {
                        model.Current.DocumentReferences.Add(new DocumentReference
                        {
                            ReferenceId = doc.DocumentId,
                            ReferenceDocumentSerial = doc.DocumentSerial,
                            ReferenceDocumentType = doc.DocumentType,
                            RefDocumentStatus = doc.Status,

                            DocumentId = upgradeDoc.DocumentId,
                            DocumentSerial = upgradeDoc.DocumentSerial,
                            DocumentType = upgradeDoc.DocumentType,
                            DocumentStatus = upgradeDoc.DocumentStatus
                        });
                    });
                }

                // For original links the roles are mirrored: the original document fills the
                // Reference fields and doc fills the Document fields. A row with one upgrade and
                // one original ends up with two entries in the same list.
                if (doc.OriginalDocuments != null)
                {
                    doc.GetOriginalDocuments().ForEach((originalDoc) => {
                        model.Current.DocumentReferences.Add(new DocumentReference
                        {
                            ReferenceId = originalDoc.DocumentId,
                            ReferenceDocumentSerial = originalDoc.DocumentSerial,
                            ReferenceDocumentType = originalDoc.DocumentType,
                            RefDocumentStatus = originalDoc.DocumentStatus,

                            DocumentId = doc.DocumentId,
                            DocumentSerial = doc.DocumentSerial,
                            DocumentType = doc.DocumentType,
                            DocumentStatus = doc.Status
                        });
                    });
                }

                // The description methods below read ContactName, DocumentSerial and ProductItems
                // from this stored record.
                model.CurrentJson = withhold;

                return model;
            }).ToList();
        }

        public static string GenerateJournalDescription(this DocumentModel<IDocument, MongoDocument> model)
        {
            return string.Empty;
        }

        /// <summary>
        /// Produces the payment-voucher text in Thai (jvMainDesc) and English (jvMainDescForeign)
        /// from the same resource key and the same arguments, except that purchase texts get the
        /// goods or services label in the matching language. Both outputs stay empty for types
        /// other than PurchaseOrder, Purchases and Expense. They also stay empty for a purchase
        /// order or purchase whose method is not cash, transfer, cheque or credit card.
        /// </summary>
        public static void GetPaymentVoucherDescription(this DocumentModel<IDocument, MongoDocument> model, out string jvMainDesc, out string jvMainDescForeign)
        {
            jvMainDesc = string.Empty;
            jvMainDescForeign = string.Empty;

            DocumentTypes documentType = model.Current.GetDocumentType();
            IPayableDocument paydoc = (IPayableDocument)model.Current;
            // MethodPayment is read through Value, so a method must already be set on the model.
            // ToModel sets one for each of its five handled types.
            PaymentMethod paymentMethos = paydoc.MethodPayment.Value;
            

            switch (documentType)
            {
                case DocumentTypes.PurchaseOrder:
                    // Cash and transfer share one template that takes the contact name and the
                    // order serial. The cheque template takes paydoc.CheckNumber as an extra first
                    // argument, giving three arguments instead of two.
                    if (paymentMethos == PaymentMethod.Cash || paymentMethos == PaymentMethod.Transfer)
                    {
                        // TranslateResource looks up the Thai text for the key, and string.Format
                        // then fills it with values taken from CurrentJson.
                        jvMainDesc = string.Format(LblMigration.ResourceManager.TranslateResource("PVPOCashOrTransferDescription", CultureType.TH),
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );

                        // This is the same key resolved for CultureType.EN and given identical
                        // arguments.
                        jvMainDescForeign = string.Format(LblMigration.ResourceManager.TranslateResource("PVPOCashOrTransferDescription", CultureType.EN),
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );
                    }
                    else if (paymentMethos == PaymentMethod.Cheque)
                    {
                        jvMainDesc = string.Format(LblMigration.ResourceManager.TranslateResource("PVPOChequeDescription", CultureType.TH),
                            paydoc.CheckNumber,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );

                        jvMainDescForeign = string.Format(LblMigration.ResourceManager.TranslateResource("PVPOChequeDescription", CultureType.EN),
                            paydoc.CheckNumber,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );
                    }
                    else if (paymentMethos == PaymentMethod.CreditCard)
                    {
                        // The credit-card template takes the same two arguments as the cash and
                        // transfer template.
                        jvMainDesc = string.Format(LblMigration.ResourceManager.TranslateResource("PVPOCreditCardDescription", CultureType.TH),
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );

                        jvMainDescForeign = string.Format(LblMigration.ResourceManager.TranslateResource("PVPOCreditCardDescription", CultureType.EN),
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );
                    }

                    break;

                case DocumentTypes.Purchases:
                    // Item1 holds the Thai goods/services label and Item2 the English one. Each is
                    // passed only to the template of its own culture.
                    var docPurchasesResouceInfo = model.CurrentJson.ProductItems.GetResourceTypeStringByDocumentProductTypes();
                    if (paymentMethos == PaymentMethod.Cash || paymentMethos == PaymentMethod.Transfer)
                    {
                        jvMainDesc = string.Format(LblMigration.ResourceManager.TranslateResource("PVRICashOrTransferDescription", CultureType.TH),
                            docPurchasesResouceInfo.Item1,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );

                        jvMainDescForeign = string.Format(LblMigration.ResourceManager.TranslateResource("PVRICashOrTransferDescription", CultureType.EN),
                            docPurchasesResouceInfo.Item2,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );
                    }
                    else if (paymentMethos == PaymentMethod.Cheque)
                    {
                        // For purchases paid by cheque, the cheque number comes first, then the
                        // goods/services label, the contact name and the serial.
                        jvMainDesc = string.Format(LblMigration.ResourceManager.TranslateResource("PVRIChequeDescription", CultureType.TH),
                            paydoc.CheckNumber,
                            docPurchasesResouceInfo.Item1,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );

                        jvMainDescForeign = string.Format(LblMigration.ResourceManager.TranslateResource("PVRIChequeDescription", CultureType.EN),
                            paydoc.CheckNumber,
                            docPurchasesResouceInfo.Item2,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );
                    }
                    else if (paymentMethos == PaymentMethod.CreditCard)
                    {
                        jvMainDesc = string.Format(LblMigration.ResourceManager.TranslateResource("PVRICreditCardDescription", CultureType.TH),
                            docPurchasesResouceInfo.Item1,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );

                        jvMainDescForeign = string.Format(LblMigration.ResourceManager.TranslateResource("PVRICreditCardDescription", CultureType.EN),
                            docPurchasesResouceInfo.Item2,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );
                    }
                    break;

                // The expense text does not depend on the payment method; it always uses the
                // contact name and the serial.
                case DocumentTypes.Expense:
                    jvMainDesc = string.Format(LblMigration.ResourceManager.TranslateResource("PVExpensePaidDescription", CultureType.TH),
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );

                    jvMainDescForeign = string.Format(LblMigration.ResourceManager.TranslateResource("PVExpensePaidDescription", CultureType.EN),
                        model.CurrentJson.ContactName,
                        model.CurrentJson.DocumentSerial
                        );
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Produces the Thai and English purchase-side voucher descriptions for expenses and
        /// purchases. For any other type, both strings stay empty.
        /// </summary>
        public static void GetPurchaseVoucherDescription(this DocumentModel<IDocument, MongoDocument> model, out string jvMainDesc, out string jvMainDescForeign)
        {
            jvMainDesc = string.Empty;
            jvMainDescForeign = string.Empty;

            DocumentTypes documentType = model.Current.GetDocumentType();
            IPayableDocument paydoc = (IPayableDocument)model.Current;
            PaymentMethod paymentMethos = paydoc.MethodPayment.Value;


            switch (documentType)
            {
                case DocumentTypes.Expense:
                    // Like the payment version, the expense text here ignores the payment method;
                    // it uses the UV key instead of the PV key.
                    jvMainDesc = string.Format(LblMigration.ResourceManager.TranslateResource("UVExpensePaidDescription", CultureType.TH),
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );

                    jvMainDescForeign = string.Format(LblMigration.ResourceManager.TranslateResource("UVExpensePaidDescription", CultureType.EN),
                        model.CurrentJson.ContactName,
                        model.CurrentJson.DocumentSerial
                        );
                    break;

                case DocumentTypes.Purchases:
                    int statusId = model.Current.StatusInt;
                    // A purchase counts as referring to a purchase order when any of its
                    // references, deleted or not, has ReferenceDocumentType PurchaseOrder. An
                    // empty list gives false. A purchase built from an order gets such an entry
                    // from ToModel's original-document loop.
                    bool hasRefDoc = model.Current.DocumentReferences.Count() > 0 ? model.Current.DocumentReferences.Select(s => s.ReferenceDocumentType).Contains(DocumentTypes.PurchaseOrder) : false;
                    var docPurchasesResouceInfo = model.CurrentJson.ProductItems.GetResourceTypeStringByDocumentProductTypes();
                    if (hasRefDoc)
                    {
                        // The serial is taken from the first reference that is not deleted and
                        // points at a purchase order.
                        string refSerial = model.Current.DocumentReferences.Where(s => !s.IsDelete && s.ReferenceDocumentType == DocumentTypes.PurchaseOrder).FirstOrDefault().ReferenceDocumentSerial;
                        // The reference template gets four arguments: the goods/services label,
                        // the purchase-order serial, the contact name and the purchase's own
                        // serial.
                        jvMainDesc = string.Format(LblMigration.ResourceManager.TranslateResource("UVRIRefDescription", CultureType.TH),
                            docPurchasesResouceInfo.Item1,
                            refSerial,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );

                        jvMainDescForeign = string.Format(LblMigration.ResourceManager.TranslateResource("UVRIRefDescription", CultureType.EN),
                            docPurchasesResouceInfo.Item2,
                            refSerial,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );
                    }
                    else
                    {
                        // The no-reference template drops the order serial and keeps three
                        // arguments.
                        jvMainDesc = string.Format(LblMigration.ResourceManager.TranslateResource("UVRINoRefDescription", CultureType.TH),
                            docPurchasesResouceInfo.Item1,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );

                        jvMainDescForeign = string.Format(LblMigration.ResourceManager.TranslateResource("UVRINoRefDescription", CultureType.EN),
                            docPurchasesResouceInfo.Item2,
                            model.CurrentJson.ContactName,
                            model.CurrentJson.DocumentSerial
                            );
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// True when at least one item is Goods or BatchNo, so batch-numbered items count as goods.
        /// </summary>
        public static bool HasGoods(this List<ProductItem> productItems)
        {
            return productItems.Where(p => p.Type == ProductTypes.Goods || p.Type == ProductTypes.BatchNo).Count() > 0 ? true : false;
        }

        /// <summary>
        /// True when at least one item is Services.
        /// </summary>
        public static bool HasServices(this List<ProductItem> productItems)
        {
            return productItems.Where(p => p.Type == ProductTypes.Services).Count() > 0 ? true : false;
        }
        /// <summary>
        /// Returns a (Thai, English) pair of labels. For example, one BatchNo item plus one
        /// Services item gives the goods and services labels joined with a slash.
        /// </summary>
        public static Tuple<string, string> GetResourceTypeStringByDocumentProductTypes(this List<ProductItem> productItems)
        {
            var hasGoods = productItems.HasGoods();
            var hasServices = productItems.HasServices();
            ResourceManager resource = LblMigration.ResourceManager;
            if (hasGoods && hasServices)
            {
                return new Tuple<string, string>
                (
                    resource.TranslateResource("goods", CultureType.TH) + "/" + resource.TranslateResource("services", CultureType.TH),
                    resource.TranslateResource("goods", CultureType.EN) + "/" + resource.TranslateResource("services", CultureType.EN)
                );
            }
            else if (hasGoods && !hasServices)
            {
                // With goods and no services, only the goods label is returned.
                return new Tuple<string, string>
                (
                    resource.TranslateResource("goods", CultureType.TH),
                    resource.TranslateResource("goods", CultureType.EN)
                );
            }
            else // default services
            {
                // Any other mix falls through to the services label, including an empty list or a
                // list holding only other product types.
                return new Tuple<string, string>
                (
                    resource.TranslateResource("services", CultureType.TH),
                    resource.TranslateResource("services", CultureType.EN)
                );
            }
        }
    }
}
