/*
 * Builds flat grid rows for contacts by joining each contact view with its bank accounts, each
 * account with its bank, and each contact with its image gallery. The joins run in memory over the
 * lists passed in. Each result carries the contact's own fields plus optional bank and media data.
 * Media taken from the gallery get a file path built from the current profile's media folder and
 * company.
 */
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Models;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Extensions
{
    public static class ContactGridExtensions
    {
        /// <summary>
        /// Null contact person, email, fax and phone values become empty strings, and a blank or
        /// whitespace branch code becomes null. Media flagged as deleted are left out.
        /// </summary>
        public static IList<ContactResult> ToGridRecord(this IEnumerable<ContactView> list, List<ContactBankAccount> contactBankAccont, List<Bank> banks, List<Gallery> galleries, ICurrentProfile currentProfile)
        {
            // Each join is a left outer join made of GroupJoin plus DefaultIfEmpty, and accounts
            // match on their CompanyId. A contact with two bank accounts becomes two rows, and one
            // with none becomes a single row whose bank fields are null. A missing account gives a
            // null bank key, so that row gets no bank either. A missing gallery gives null Media.
            return list.GroupJoin(contactBankAccont,
            s => s.Id,
            c => c.CompanyId,
            (s, c) => new { s, c })
            .SelectMany(
            a => a.c.DefaultIfEmpty(),
            (a, c) => new { a.s, c })

            .GroupJoin(banks,
            a => a.c != null ? a.c.BankId : (int?)null,
            b => b.Id,
            (a, cb) => new { A = a, Cb = cb })
            .SelectMany(
            a => a.Cb.DefaultIfEmpty(),
            (a, b) => new { a.A, B = b })

            .GroupJoin(galleries,
            a => a.A.s.GalleryId,
            g => g.Id,
            (a, sg) => new { A = a, Sg = sg })
            .SelectMany(
            a => a.Sg.DefaultIfEmpty(),
            (a, g) => new ContactResult
                {
                    Id = a.A.A.s.Id,
                    Code = a.A.A.s.ContactCode,
                    Name = a.A.A.s.NameLocal,
                    AddressLocal = a.A.A.s.AddressLocal,
                    AddressLocalLine2 = a.A.A.s.AddressLocalLine2,
                    AddressLocalLine3 = a.A.A.s.AddressLocalLine3,
                    ContactPerson = a.A.A.s.ContactPerson == null ? string.Empty : a.A.A.s.ContactPerson,
                    Branch = a.A.A.s.Branch,
                    BranchCode = !string.IsNullOrWhiteSpace(a.A.A.s.BranchCode) ? a.A.A.s.BranchCode : null,
                    DefaultCreditDays = a.A.A.s.DefaultCreditDays,
                    TaxId = a.A.A.s.CompanyTaxId,
                    Email = a.A.A.s.Email == null ? string.Empty : a.A.A.s.Email,
                    Fax = a.A.A.s.Fax == null ? string.Empty : a.A.A.s.Fax,
                    Office = a.A.A.s.Phone1 == null ? string.Empty : a.A.A.s.Phone1,
                    Mobile = a.A.A.s.Phone2 == null ? string.Empty : a.A.A.s.Phone2,
                    Website = a.A.A.s.Websites,
                    ContactType = a.A.A.s.ContactType,
                    ContactGroup = a.A.A.s.ContactGroup,
                    ShippingAddress = a.A.A.s.ShippingAddress,
                    InternalNotes = a.A.A.s.InternalNotes,
                    Remarks = a.A.A.s.Remarks,
                    BankId = a.A.B?.Id,
                    BankName = a.A.B?.Name,
                    BankBranch = a.A.A.c?.Branch,
                    BankAccountNumber = a.A.A.c?.AccountNumber,
                    BankAccountType = a.A.A.c?.AccountType,
                    Media = g == null ? null : g.Media.Where(m => m.IsDeleted != true).Select(m => _GetMedia(m, currentProfile)).ToList(),
                    ZipCode = a.A.A.s.ZipCode
                }
            ).ToList();
        }



        /// <summary>
        /// Sets Path on the given Media object itself and returns it, so the gallery's media are
        /// changed in place. The path is the media folder, then the company Id, then the contacts
        /// images folder, then the media Url.
        /// </summary>
        private static Media _GetMedia(Media m, ICurrentProfile currentProfile)
        {
            m.Path = currentProfile.MediaFolder + currentProfile.Company.Id.ToString() + "/contacts/images/" + m.Url;
            return m;
        }
    }
}
