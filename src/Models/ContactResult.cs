/*
 * Flat view of one contact for display or export. It holds identity, tax and branch details, three
 * address lines plus a shipping address, and several contact channels. It also carries optional
 * default credit days, optional bank details, the contact group and attached media.
 */
using System.Collections.Generic;
using System.Web;
using Dallanix.Data;
using Dallanix.Data.Model;

namespace Dallanix.Logic.Models
{
    public class ContactResult
    {
        public long Id { get; set; }
        public ContactTypes ContactType { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string AddressLocal { get; set; }
        public string AddressLocalLine2 { get; set; }
        public string AddressLocalLine3 { get; set; }
        public string TaxId { get; set; }
        public string Branch { get; set; }
        public string BranchCode { get; set; }
        public string ContactPerson { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        /// <summary>
        /// Null means no default credit term was given, which differs from zero days.
        /// </summary>
        public int? DefaultCreditDays { get; set; }
        public string Office { get; set; }
        public string Fax { get; set; }
        public string Website { get; set; }
        public string ShippingAddress { get; set; }
        public string InternalNotes { get; set; }
        public string Remarks { get; set; }
        public string ZipCode { get; set; }
        /// <summary>
        /// The bank fields are optional: BankId and BankAccountType are nullable, and the name,
        /// branch and account number are free text.
        /// </summary>
        public int? BankId { get; set; }
        public string BankName { get; set; }
        public string BankBranch { get; set; }
        public string BankAccountNumber { get; set; }
        public BankAccountType? BankAccountType { get; set; }
        public ContactGroups ContactGroup { get; set; }
        /// <summary>
        /// Media entries from the data layer attached to the contact.
        /// </summary>
        public List<Media> Media { get; set; }
    }
}
