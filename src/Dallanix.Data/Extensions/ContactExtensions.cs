/*
 * Turns Contact entities into ContactView rows, all of them stamped with one company.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Data.Extensions
{
    public static class ContactExtensions
    {
        /// <summary>
        /// The contacts as ContactView rows of the given company.
        /// </summary>
        public static List<ContactView> ToListView(this List<Contact> contacts, long companyId)
        {
            // A null list gives an empty list, so callers never receive null.
            if (contacts == null)
            {
                return new List<ContactView>();
            }
            // CompanyId comes from the argument, not from the contact, so two contacts mapped with
            // companyId 7 both get CompanyId 7. A null element inside the list throws on c.Id.
            return contacts.Select(c => new ContactView
            {
                Id = c.Id,
                CompanyId = companyId,
                ContactType = c.ContactType,
                ContactGroup = c.ContactGroup,
                ContactCode = c.ContactCode,
                NameLocal = c.NameLocal,
                NameForeign = c.NameForeign,
                AddressLocal = c.AddressLocal,
                AddressLocalLine2 = c.AddressLocalLine2,
                AddressLocalLine3 = c.AddressLocalLine3,
                ZipCode = c.ZipCode,
                ShippingAddress = c.ShippingAddress,
                CompanyTaxId = c.CompanyTaxId,
                Branch = c.Branch,
                BranchCode = c.BranchCode,
                ContactPerson = c.ContactPerson,
                Email = c.Email,
                Phone1 = c.Phone1,
                Phone2 = c.Phone2,
                Fax = c.Fax,
                Websites = c.Websites,
                InternalNotes = c.InternalNotes,
                Remarks = c.Remarks,
                DefaultCreditDays = c.DefaultCreditDays,
                GalleryId = c.GalleryId,
                IsActive = c.IsActive,
                IsDelete = c.IsDelete
            }).ToList();
        }
    }
}
