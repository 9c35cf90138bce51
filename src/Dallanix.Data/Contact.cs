/*
 * A customer or supplier contact: code, local and foreign names, address, tax id, branch, person,
 * phone and web details, a default VAT rate and credit days, and status flags. It has no CompanyId
 * of its own. CompanyContact rows tie it to companies, and the document collections list every
 * quotation, invoice, receipt, purchase, expense and withholding tax that points at it.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data.Models;

namespace Dallanix.Data
{
    public partial class Contact
    {
        public long Id { get; set; }
        /// <summary>
        /// ContactTypes keeps Customer (1) and Customers (2) as separate values, so testing for one
        /// does not match the other.
        /// </summary>
        public ContactTypes ContactType { get; set; }
        /// <summary>
        /// ContactGroups gives several names to one number. For example, Customer, Corporation and
        /// CORPORATE all store 2, and Supplier, Seller and Individual all store 4.
        /// </summary>
        public ContactGroups ContactGroup { get; set; }
        public string ContactCode { get; set; }
        public string NameLocal { get; set; }
        public string NameForeign { get; set; }
        public string AddressLocal { get; set; }
        public string AddressLocalLine2 { get; set; }
        public string AddressLocalLine3 { get; set; }
        public string ZipCode { get; set; }
        public string ShippingAddress { get; set; }
        public string CompanyTaxId { get; set; }
        public string Branch { get; set; }
        public string BranchForeign { get; set; }
        public string BranchCode { get; set; }
        public string ContactPerson { get; set; }
        public string Email { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Phone3 { get; set; }
        public string Fax { get; set; }
        public string Websites { get; set; }
        public string InternalNotes { get; set; }
        public string Remarks { get; set; }
        public string LogoImage { get; set; }
        /// <summary>
        /// An int rate copied onto the contact, apart from the company's own VATRate.
        /// </summary>
        public int VATRate { get; set; }
        /// <summary>
        /// Nullable, so a contact without a default credit term keeps this null rather than 0.
        /// </summary>
        public int? DefaultCreditDays { get; set; }
        public long? GalleryId { get; set; }
        /// <summary>
        /// IsActive and IsDelete are separate flags, so a contact can be deleted while still marked
        /// active.
        /// </summary>
        public bool IsActive { get; set; }
        public bool IsDelete { get; set; }
        public bool IsDefault { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public long ModifiedBy { get; set; }

        /// <summary>
        /// Each CompanyContacts row pairs a CompanyId with this ContactId; this is the only link
        /// from a contact to its companies.
        /// </summary>
        public virtual ICollection<CompanyContacts> CompanyContact { get; set; }
        public virtual ICollection<ContactBankAccount> ContactBankAccount { get; set; }
        public virtual ICollection<Quotation> Quotation { get; set; }
        public virtual ICollection<BillingNote> BillingNote { get; set; }
        public virtual ICollection<Invoice> Invoice { get; set; }
        public virtual ICollection<ReceivableInvoice> ReceivableInvoice { get; set; }
        public virtual ICollection<Receipt> Receipt { get; set; }
        public virtual ICollection<CashInvoice> CashInvoice { get; set; }
        public virtual ICollection<CreditNote> CreditNote { get; set; }
        public virtual ICollection<DebitNote> DebitNote { get; set; }
        public virtual ICollection<PurchaseOrder> PurchaseOrder { get; set; }
        public virtual ICollection<Purchase> Purchase { get; set; }
        public virtual ICollection<ExpenseList> ExpenseList { get; set; }
        public virtual ICollection<WithholdingTax> WithholdingTax { get; set; }
    }
}
