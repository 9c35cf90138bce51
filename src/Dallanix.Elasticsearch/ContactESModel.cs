/*
 * Search-index shape of a contact, scoped by CompanyId, covering names, addresses, tax and branch
 * data, contact channels, bank details and attached media. GetId converts the stored text back to
 * a long for code that needs the relational key.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.Model;
using Dallanix.Elasticsearch.Models;

namespace Dallanix.Elasticsearch
{
    /// <summary>A contact as it is indexed for search; Id holds the contact's numeric id as text.</summary>
    public class ContactESModel
    {
        public string Id { get; set; }
        /// <summary>
        /// CompanyId is a long here, while DocumentESModel stores its CompanyId as a string.
        /// </summary>
        public long CompanyId { get; set; }
        public ContactGroups ContactGroup { get; set; }
        public ContactTypes ContactType { get; set; }
        public string ContactCode { get; set; }
        public string NameLocal { get; set; }
        public string NameLocalStandard { get; set; }
        public string NameLocalICU { get; set; }
        public string NameForeign { get; set; }
        public string AddressLocal { get; set; }
        public string AddressLocalLine2 { get; set; }
        public string AddressLocalLine3 { get; set; }
        public string AddressForeign { get; set; }
        public string AddressForeignLine2 { get; set; }
        public string AddressForeignLine3 { get; set; }
        public string CompanyTaxId { get; set; }
        public string Branch { get; set; }
        public string BranchCode { get; set; }
        public string ContactPerson { get; set; }
        public string Email { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public int DefaultCreditDays { get; set; }
        public string Fax { get; set; }
        public string Website { get; set; }
        public string ShippingAddress { get; set; }
        public string InternalNotes { get; set; }
        public string Remarks { get; set; }
        public string ZipCode { get; set; }
        /// <summary>
        /// BankId is an int, while the other ids in this model are long.
        /// </summary>
        public int BankId { get; set; }
        public string BankBranch { get; set; }
        public string BankAccountNumber { get; set; }
        /// <summary>
        /// Nullable, so a contact can be indexed with no bank account type.
        /// </summary>
        public BankAccountType? BankAccountType { get; set; }
        public long? GalleryId { get; set; }
        public List<MediaESModel> Media { get; set; }

        public long GetId()
        {
            // Convert.ToInt64 returns 0 for a null Id, throws FormatException for text that is not
            // a whole number, and throws OverflowException for a number outside long's range; for
            // example, "1024" gives 1024.
            return Convert.ToInt64(Id);
        }
    }
}
