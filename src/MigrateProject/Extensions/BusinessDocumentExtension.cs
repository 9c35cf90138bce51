/*
 * Extension predicates that classify the Current document of a DocumentModel for migration by
 * testing its document type, its integer status against the matching status enum, its payment
 * method and the types of the documents it references. Many overloads also take a Company and fold
 * in its IsVat flag. The payment-method and reference variants build on the base checks
 * IsInvoicePaid, IsReceiptPaidRefInvoice and IsPurchasePaid. The last two methods test a
 * CompanyMigrations record: IsMigration is a null test, and IsDocumentMigration combines it with
 * the document's IsMigrate flag and its creation time. No state is shared; each call reads only
 * its arguments.
 */
using Dallanix.Data.Extensions;
using Dallanix.Data.Models.DocumentModels;
using System;
using System.Linq;


namespace Dallanix.Logic.MigrateProject.Extensions
{
    public static class BusinessDocumentExtension
    {

        public static bool IsInvoiceVoid(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // The type test comes first because StatusInt is compared with InvoiceStatus values,
            // so a non-invoice whose status number happens to equal Void's number must not match.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.INV) && (model.Current.StatusInt == (int)Data.InvoiceStatus.Void))
                return true;
            return false;
        }

        public static bool IsInvoiceAwaiting(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // Awaiting means neither Paid nor Void and a payment method of Debt. Because &&
            // short-circuits, the cast to Data.Invoice runs only after the document has passed the
            // INV type test. An open invoice with any other payment method gives false.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.INV) && (model.Current.StatusInt != (int)Data.InvoiceStatus.Paid) 
                && (model.Current.StatusInt != (int)Data.InvoiceStatus.Void) 
                && (((Data.Invoice)model.Current).MethodPayment == Data.PaymentMethod.Debt))
                return true;
            return false;
        }

        public static bool IsInvoicePaid(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // Paid needs both the Paid status and a non-null DatePayment. A Paid invoice with no
            // payment date gives false here, and so does every IsInvoicePaidBy* check built on
            // this one.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.INV) && (model.Current.StatusInt == (int)Data.InvoiceStatus.Paid) 
                && (((Data.IPayableDocument)model.Current).DatePayment != null))
                return true;
            return false;
        }

        public static bool IsInvoicePaidByCash(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // IsInvoicePaid has already confirmed the INV type before the cast to Data.Invoice is
            // reached, so only paid invoices get their payment method read.
            if (model.IsInvoicePaid() && ((Data.Invoice)model.Current).MethodPayment == Data.PaymentMethod.Cash)
                return true;
            return false;
        }

        public static bool IsInvoicePaidByCheque(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            if (model.IsInvoicePaid() && ((Data.Invoice)model.Current).MethodPayment == Data.PaymentMethod.Cheque)
                return true;
            return false;
        }

        public static bool IsInvoicePaidByBankTransfer(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // Bank transfer corresponds to PaymentMethod.TransferMoney; the other three variants
            // differ only in the enum value compared.
            if (model.IsInvoicePaid() && ((Data.Invoice)model.Current).MethodPayment == Data.PaymentMethod.TransferMoney)
                return true;
            return false;
        }

        public static bool IsInvoicePaidByCreditCard(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            if (model.IsInvoicePaid() && ((Data.Invoice)model.Current).MethodPayment == Data.PaymentMethod.Card)
                return true;
            return false;
        }

        public static bool IsReceiptSingle(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // A single receipt has no references of any type. One non-invoice reference is enough
            // to make this false.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.RE) && (model.Current.DocumentReferences.Count() == 0))
                return true;
            return false;
        }

        public static bool IsReceiptRefInvoiceVoid(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // The filter is built before the type check and is lazily evaluated, so Count() and
            // FirstOrDefault() each enumerate DocumentReferences again. Exactly one invoice
            // reference is required: two give false, and references of other types are ignored.
            // Count() == 1 guarantees FirstOrDefault returns that reference, whose
            // RefDocumentStatus is the invoice's status as recorded on the reference, not the
            // receipt's own status.
            var refHasInvoice = model.Current.DocumentReferences.Where(c => c.ReferenceDocumentType == Data.DocumentTypes.INV);
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.RE) && (refHasInvoice.Count() == 1) && (refHasInvoice.FirstOrDefault().RefDocumentStatus == (int)Data.InvoiceStatus.Void))
                return true;
            return false;
        }

        public static bool IsReceiptVoidRefInvoice(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // This tests the receipt's own Void status, not the referenced invoice's, and still
            // requires exactly one invoice reference.
            var refHasInvoice = model.Current.DocumentReferences.Where(c => c.ReferenceDocumentType == Data.DocumentTypes.INV);
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.RE) && (model.Current.StatusInt == (int)Data.ReceiptStatus.Void) && (refHasInvoice.Count() == 1))
                return true;
            return false;
        }

        public static bool IsReceiptAwaitingRefInvoice(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // A receipt that is neither Paid nor Void counts as awaiting only with exactly one
            // invoice reference; with zero or two it gives false.
            var refHasInvoice = model.Current.DocumentReferences.Where(c => c.ReferenceDocumentType == Data.DocumentTypes.INV);
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.RE) && (model.Current.StatusInt != (int)Data.ReceiptStatus.Paid) && (model.Current.StatusInt != (int)Data.ReceiptStatus.Void) && (refHasInvoice.Count() == 1))
                return true;
            return false;
        }

        public static bool IsReceiptPaidRefInvoice(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // Unlike the awaiting and void checks, any number of invoice references is accepted as
            // long as there is at least one. Contains on an empty sequence is already false, so
            // the Count() > 0 test does not change the result. No payment date is checked here,
            // unlike invoices and purchases.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.RE) && (model.Current.StatusInt == (int)Data.ReceiptStatus.Paid) && (model.Current.DocumentReferences.Count() > 0) && (model.Current.DocumentReferences.Select(s => s.ReferenceDocumentType)).Contains(Data.DocumentTypes.INV))
                return true;
            return false;
        }


        public static bool IsReceiptPaidByCashWithRefInvoice(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // IsReceiptPaidRefInvoice has already confirmed the RE type, so the cast to
            // Data.Receipt runs only for paid receipts that reference an invoice.
            if (model.IsReceiptPaidRefInvoice() && ((Data.Receipt)model.Current).MethodPayment == Data.PaymentMethod.Cash)
                return true;
            return false;
        }

        public static bool IsReceiptPaidByBankTransferWithRefInvoice(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            if (model.IsReceiptPaidRefInvoice() && ((Data.Receipt)model.Current).MethodPayment == Data.PaymentMethod.TransferMoney)
                return true;
            return false;
        }

        public static bool IsReceiptPaidByChequeWithRefInvoice(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            if (model.IsReceiptPaidRefInvoice() && ((Data.Receipt)model.Current).MethodPayment == Data.PaymentMethod.Cheque)
                return true;
            return false;
        }

        public static bool IsReceiptPaidByCreditCardWithRefInvoice(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            if (model.IsReceiptPaidRefInvoice() && ((Data.Receipt)model.Current).MethodPayment == Data.PaymentMethod.Card)
                return true;
            return false;
        }

        public static bool IsPurchaseOrderPaid(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // Purchase orders count as paid on status alone; no payment date or reference is
            // checked.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PO) && (model.Current.StatusInt == (int)Data.PurchaseOrderStatus.Paid))
                return true;
            return false;
        }

        public static bool IsPurchaseOrderPaidWithCompanyVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // Because && short-circuits, company is read only when the document is a paid purchase
            // order.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PO) && model.Current.StatusInt == (int)Data.PurchaseOrderStatus.Paid && company.IsVat)
                return true;
            return false;
        }

        public static bool IsPurchaseOrderPaidWithCompanyNonVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // Same document conditions as the Vat variant with IsVat negated, so for a paid
            // purchase order exactly one of the two is true.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PO) && model.Current.StatusInt == (int)Data.PurchaseOrderStatus.Paid && !company.IsVat)
                return true;
            return false;
        }

        public static bool IsPurchaseVoid(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // A void purchase is identified by type and status only; its references are not
            // inspected.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt == (int)Data.PurchaseStatus.Void))
                return true;
            return false;
        }

        public static bool IsPurchaseAwaitingWithRefPO(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // An open purchase qualifies when at least one reference is a purchase order; other
            // references alongside it do not matter.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt != (int)Data.PurchaseStatus.Paid) 
                && (model.Current.StatusInt != (int)Data.PurchaseStatus.Void) && (model.Current.DocumentReferences.Count() > 0) 
                && (model.Current.DocumentReferences.Select(s => s.ReferenceDocumentType)).Contains(Data.DocumentTypes.PO))
                return true;
            return false;
        }

        public static bool IsPurchasePaid(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // Same shape as IsInvoicePaid: a Paid purchase without a DatePayment gives false, and
            // so do IsPurchasePaidWithRefPO, IsPurchasePaidNonRef and the company variants that
            // call this method.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt == (int)Data.PurchaseStatus.Paid) 
                && (((Data.IPayableDocument)model.Current).DatePayment != null))
                return true;
            return false;
        }

        public static bool IsPurchasePaidWithRefPO(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            if (model.IsPurchasePaid() && (model.Current.DocumentReferences.Count() > 0) && (model.Current.DocumentReferences.Select(s => s.ReferenceDocumentType)).Contains(Data.DocumentTypes.PO))
                return true;
            return false;
        }

        public static bool IsPurchasePaidNonRef(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // No references of any type are allowed, so a paid purchase referencing only non-PO
            // documents matches neither this check nor IsPurchasePaidWithRefPO.
            if (model.IsPurchasePaid() && (model.Current.DocumentReferences.Count() == 0))
                return true;
            return false;
        }

        public static bool IsPurchaseAwaitingNonRef(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // An open purchase with an empty reference list; this is the counterpart of
            // IsPurchaseAwaitingWithRefPO, and together they cover every open purchase except
            // those whose references contain no purchase order.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt != (int)Data.PurchaseStatus.Paid) 
                && (model.Current.StatusInt != (int)Data.PurchaseStatus.Void) && (model.Current.DocumentReferences.Count() == 0))
                return true;
            return false;
        }


        public static bool IsPurchaseVoidWithCompanyVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt == (int)Data.PurchaseStatus.Void) && company.IsVat)
                return true;
            return false;
        }

        public static bool IsPurchaseAwaitingWithRefPOWithCompanyVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // Returning company.IsVat after the document checks gives the same truth table as
            // adding && company.IsVat to the condition; company is still read only when the
            // document checks pass.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt != (int)Data.PurchaseStatus.Paid) 
                && (model.Current.StatusInt != (int)Data.PurchaseStatus.Void) && (model.Current.DocumentReferences.Count() > 0) 
                && (model.Current.DocumentReferences.Select(s => s.ReferenceDocumentType)).Contains(Data.DocumentTypes.PO))
                return company.IsVat;
            return false;
        }

        public static bool IsPurchasePaidWithCompanyVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // These conditions repeat IsPurchasePaid inline instead of calling it, so a change to
            // IsPurchasePaid must be copied here and into IsPurchasePaidWithCompanyNonVat to keep
            // them in step.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt == (int)Data.PurchaseStatus.Paid) 
                && (((Data.IPayableDocument)model.Current).DatePayment != null))
                return company.IsVat;
            return false;
        }

        public static bool IsPurchasePaidWithRefPOWithCompanyVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // Paid status, payment date and at least one purchase order reference; the result is
            // then the company's VAT flag.
            if (model.IsPurchasePaid() && (model.Current.DocumentReferences.Count() > 0) && (model.Current.DocumentReferences.Select(s => s.ReferenceDocumentType)).Contains(Data.DocumentTypes.PO))
                return company.IsVat;
            return false;
        }

        public static bool IsPurchasePaidNonRefWithCompanyVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // A paid purchase with no references at all, for a VAT company.
            if (model.IsPurchasePaid() && (model.Current.DocumentReferences.Count() == 0) && company.IsVat)
                return true;
            return false;
        }

        public static bool IsPurchaseAwaitingNonRefWithCompanyVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // Open means neither Paid nor Void; the reference list must be empty and the company
            // must be VAT registered.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt != (int)Data.PurchaseStatus.Paid) 
                && (model.Current.StatusInt != (int)Data.PurchaseStatus.Void) && (model.Current.DocumentReferences.Count() == 0) && company.IsVat)
                return true;
            return false;
        }




        /// <summary>
        /// Each NonVat method from here mirrors its Vat counterpart above with IsVat negated, so
        /// when the document conditions hold exactly one of each pair is true for a given company.
        /// </summary>
        public static bool IsPurchaseVoidWithCompanyNonVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt == (int)Data.PurchaseStatus.Void) && !company.IsVat)
                return true;
            return false;
        }

        public static bool IsPurchaseAwaitingWithRefPOWithCompanyNonVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // Returns !company.IsVat once the document is an open purchase with at least one
            // purchase order reference.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt != (int)Data.PurchaseStatus.Paid) 
                && (model.Current.StatusInt != (int)Data.PurchaseStatus.Void) && (model.Current.DocumentReferences.Count() > 0) 
                && (model.Current.DocumentReferences.Select(s => s.ReferenceDocumentType)).Contains(Data.DocumentTypes.PO))
                return !company.IsVat;
            return false;
        }

        public static bool IsPurchasePaidWithCompanyNonVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // Repeats the IsPurchasePaid conditions inline, like the Vat variant.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt == (int)Data.PurchaseStatus.Paid) 
                && (((Data.IPayableDocument)model.Current).DatePayment != null))
                return !company.IsVat;
            return false;
        }

        public static bool IsPurchasePaidWithRefPOWithCompanyNonVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // Built on IsPurchasePaid plus a purchase order reference, then negates the VAT flag.
            if (model.IsPurchasePaid() && (model.Current.DocumentReferences.Count() > 0) && (model.Current.DocumentReferences.Select(s => s.ReferenceDocumentType)).Contains(Data.DocumentTypes.PO))
                return !company.IsVat;
            return false;
        }

        public static bool IsPurchasePaidNonRefWithCompanyNonVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // A paid purchase with an empty reference list for a company that is not VAT
            // registered.
            if (model.IsPurchasePaid() && (model.Current.DocumentReferences.Count() == 0) && !company.IsVat)
                return true;
            return false;
        }

        public static bool IsPurchaseAwaitingNonRefWithCompanyNonVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // An open purchase with no references, for a company that is not VAT registered.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PU) && (model.Current.StatusInt != (int)Data.PurchaseStatus.Paid) 
                && (model.Current.StatusInt != (int)Data.PurchaseStatus.Void) && (model.Current.DocumentReferences.Count() == 0) && !company.IsVat)
                return true;
            return false;
        }

        public static bool IsExpense(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model)
        {
            // Expenses are identified by the PA type alone; neither status nor references are
            // checked, so void expenses also match.
            if (model.Current.GetDocumentType() == Data.DocumentTypes.PA)
                return true;
            return false;
        }

        public static bool IsExpenseWithCompanyVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // company is read only after the PA type test passes.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PA) && (company.IsVat))
                return true;
            return false;
        }

        public static bool IsExpenseWithCompanyNonVat(this DocumentModel<Data.IDocument, Data.Models.Mongo.MongoDocument> model, Data.Company company)
        {
            // Complement of IsExpenseWithCompanyVat for PA documents.
            if ((model.Current.GetDocumentType() == Data.DocumentTypes.PA) && (!company.IsVat))
                return true;
            return false;
        }


        public static bool IsMigration(this Data.Models.CompanyMigrations companyMigrations)
        {
            // Extension methods can be invoked on a null reference, so this works as a null test
            // for a missing migration record.
            if (companyMigrations != null)
                return true; 

            return false;
        }

        public static bool IsDocumentMigration(this Data.IDocument model, Data.Models.CompanyMigrations companyMigrations)
        {
            // A document counts as migrated only when a migration record exists, the document
            // carries the IsMigrate flag, and it was created strictly before the record's
            // ModifiedOn; equal times give false. Short-circuiting means ModifiedOn is never read
            // when companyMigrations is null, which yields false.
            return companyMigrations.IsMigration() && model.IsMigrate && (model.CreatedOn < companyMigrations.ModifiedOn);
        }

    }
}
