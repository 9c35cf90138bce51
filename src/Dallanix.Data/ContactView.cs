/*
 * A flat row with no navigations. Unlike Contact, it carries a CompanyId and three foreign address
 * lines. It lacks several of Contact's fields, among them Phone3, BranchForeign, VATRate,
 * LogoImage, IsDefault and the timestamps.
 */
namespace Dallanix.Data
{
    /// <summary>
    /// Read-only row of the contact view: a contact joined with the company it belongs to.
    /// </summary>
    public partial class ContactView
    {
        public long Id { get; set; }
        /// <summary>
        /// Contact itself has no CompanyId, so here the owning company is a plain column to filter
        /// on.
        /// </summary>
        public long CompanyId { get; set; }
        public ContactTypes ContactType { get; set; }
        public ContactGroups ContactGroup { get; set; }
        public string ContactCode { get; set; }
        public string NameLocal { get; set; }
        public string NameForeign { get; set; }
        public string AddressLocal { get; set; }
        public string AddressLocalLine2 { get; set; }
        public string AddressLocalLine3 { get; set; }
        /// <summary>
        /// Contact has no foreign address fields, so these three lines are found only on this row.
        /// </summary>
        public string AddressForeign { get; set; }
        public string AddressForeignLine2 { get; set; }
        public string AddressForeignLine3 { get; set; }
        public string ZipCode { get; set; }
        public string ShippingAddress { get; set; }
        public string CompanyTaxId { get; set; }
        public string Branch { get; set; }
        public string BranchCode { get; set; }
        public string ContactPerson { get; set; }
        public string Email { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string Websites { get; set; }
        public string InternalNotes { get; set; }
        public string Remarks { get; set; }
        public int? DefaultCreditDays { get; set; }
        public long? GalleryId { get; set; }
        public bool IsActive { get; set; }
        public bool IsDelete { get; set; }
    }
}
