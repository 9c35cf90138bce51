/*
 * A company's profile: local and foreign names, addresses with up to three lines each, the
 * province, amphur and district ids, tax id and branch. It also holds the contact channels, the
 * VAT settings and the company type. Beside them sit single references to its document and payroll
 * preferences, and collections of subscriptions, users, and the link rows that tie products,
 * units, categories, stock on hand and expense categories to the company.
 */
using System;
using System.Collections.Generic;

namespace Dallanix.Data
{
    public partial class Company
    {
        public long Id { get; set; }
        public string NameLocal { get; set; }
        public string NameForeign { get; set; }
        public string Address { get; set; }
        public string AddressLocal { get; set; }
        public string AddressLocalLine2 { get; set; }
        public string AddressLocalLine3 { get; set; }
        public string AddressForeign { get; set; }
        public string AddressForeignLine2 { get; set; }
        public string AddressForeignLine3 { get; set; }
        public long ProvinceId { get; set; }
        public long AmphurId { get; set; }
        public long DistrictId { get; set; }
        public string ZipCode { get; set; }
        public string Branch { get; set; }
        public string BranchForeign { get; set; }
        public string BranchCode { get; set; }
        public string CompanyTaxId { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string Websites { get; set; }
        public string LogoImage { get; set; }
        /// <summary>
        /// CompanyTypeEnum has two values, Personal (0) and Juristic (1), so a company with no type
        /// set reads as Personal.
        /// </summary>
        public CompanyTypeEnum CompanyType { get; set; }
        /// <summary>
        /// The VAT rate is a whole-number int. It is kept next to the IsVat flag, which says
        /// whether VAT applies.
        /// </summary>
        public int VATRate { get; set; }
        public bool IsVat { get; set; }
        public bool IsActive { get; set; }
        public bool IsAdvance { get; set; }
        public string ChequeDocumentFormat { get; set; }
        public long ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }

        /// <summary>
        /// A single reference, not a collection; CompanyPreferences has CompanyId as its only id.
        /// </summary>
        public virtual CompanyPreferences CompanyPreferences { get; set; }
        public virtual PayrollPreferences PayrollPreferences { get; set; }
        public virtual ICollection<CompanySubscription> CompanySubscription { get; set; }
        public virtual ICollection<CompanyUser> CompanyUser { get; set; }
        public virtual ICollection<CompanyProduct> CompanyProduct { get; set; }
        public virtual ICollection<CompanyProductUnit> CompanyProductUnit { get; set; }
        public virtual ICollection<CompanyProductCategory> CompanyProductCategory { get; set; }
        /// <summary>
        /// Each stock row holds a Quantity for one product of this company.
        /// </summary>
        public virtual ICollection<CompanyProductStockOnHand> CompanyProductStockOnHand { get; set; }
        public virtual ICollection<CompanyExpenseCategory> CompanyExpenseCategory { get; set; }
    }
}
