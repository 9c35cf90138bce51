/*
 * Converts contact database entities into search documents and turns those documents back into two
 * outward shapes, a result and a view. The collection overload left-joins each contact to its bank
 * accounts, each account's bank and the contact's gallery, then passes every joined row to the
 * single-contact overload. The reverse direction copies document fields across one by one, with
 * some renamed along the way.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Elasticsearch;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Extensions
{
    public static class ContactESExtensions
    {
        /// <summary>
        /// Any of the account, bank and gallery arguments may be null. A null account leaves the
        /// bank branch, number and type null. A null bank gives BankId 0, and a null gallery gives
        /// null Media. A missing DefaultCreditDays becomes 0. The local name is written to three
        /// name fields so the same text is indexed under each of them. Media marked deleted are
        /// filtered out before conversion.
        /// </summary>
        public static ContactESModel ToContactESModel(this Contact list, ContactBankAccount contactBankAccount, Bank bank, Data.Gallery gallery, long CompanyId)
        {
            return new ContactESModel()
            {
                Id = list.Id.ToString(),
                CompanyId = CompanyId,
                ContactGroup = list.ContactGroup,
                ContactType = list.ContactType,
                ContactCode = list.ContactCode,
                NameLocal = list.NameLocal,
                NameLocalStandard = list.NameLocal,
                NameLocalICU = list.NameLocal,
                NameForeign = list.NameForeign,
                AddressLocal = list.AddressLocal,
                AddressLocalLine2 = list.AddressLocalLine2,
                AddressLocalLine3 = list.AddressLocalLine3,
                AddressForeign = list.AddressLocal,
                AddressForeignLine2 = list.AddressLocalLine2,
                AddressForeignLine3 = list.AddressLocalLine3,
                CompanyTaxId = list.CompanyTaxId,
                Branch = list.Branch,
                BranchCode = list.BranchCode,
                ContactPerson = list.ContactPerson,
                Email = list.Email,
                Phone2 = list.Phone2,
                DefaultCreditDays = list.DefaultCreditDays.GetValueOrDefault(),
                Phone1 = list.Phone1,
                Fax = list.Fax,
                Website = list.Websites,
                ShippingAddress = list.ShippingAddress,
                InternalNotes = list.InternalNotes,
                Remarks = list.Remarks,
                ZipCode = list.ZipCode,

                BankId = bank == null ? 0 : bank.Id,
                BankBranch = contactBankAccount?.Branch,
                BankAccountNumber = contactBankAccount?.AccountNumber,
                BankAccountType = contactBankAccount?.AccountType,

                GalleryId = list.GalleryId,
                Media = gallery == null ? null : gallery.Media.Where(m => !m.IsDeleted).ToList().ToContactESMedia()
            };
        }
        public static List<ContactESModel> ToContactESModel(this IEnumerable<Contact> list, IEnumerable<ContactBankAccount> contactBankAccont, IEnumerable<Bank> banks,List<Data.Gallery> galleries, long CompanyId)
        {
            // Every join is a left join, so a contact with no account, bank or gallery still
            // produces one document with those parts null. Each extra match multiplies the rows,
            // so a contact with two accounts yields two documents with the same Id. The bank key
            // is null when there is no account, so no bank matches that row. In the nested
            // anonymous path a.a.a.a.a.s, the five steps walk back through the joins to the
            // contact. In the same way, a.a.a.a.c reaches the account and a.a.b reaches the bank.
            return list.GroupJoin(contactBankAccont, s => s.Id, c => c.ContactId, (s, sc) => new { s, sc })
                .SelectMany(a => a.sc.DefaultIfEmpty(), (a, c) => new { a, c })
                .GroupJoin(banks, a => a?.c?.BankId, b => b.Id, (a, cb) => new { a = a, cb = cb })
                .SelectMany(a => a.cb.DefaultIfEmpty(), (a, b) => new { a, b })
                .GroupJoin(galleries, a => a.a.a.a.s?.GalleryId, g => g.Id, (a, sg) => new { a, sg })
                .SelectMany(a => a.sg.DefaultIfEmpty(), (a,g) => ToContactESModel(a.a.a.a.a.s, a.a.a.a.c, a.a.b, g, CompanyId)).ToList();
        }
        /// <summary>
        /// A null document gives a null result rather than an exception. Phone2 is exposed as
        /// Mobile and Phone1 as Office. The foreign name and address fields are not carried over.
        /// Media is built only when GalleryId has a value, and the gallery id is passed so the
        /// media can be tied to it.
        /// </summary>
        public static ContactResult ToContactResult(this ContactESModel esModel, ICurrentProfile currentProfile)
        {
            if (esModel == null) return null;
            return new ContactResult()
            {
                Id = esModel.GetId(),
                ContactType = esModel.ContactType,
                ContactGroup = esModel.ContactGroup,
                Code = esModel.ContactCode,
                Name = esModel.NameLocal,
                AddressLocal = esModel.AddressLocal,
                AddressLocalLine2 = esModel.AddressLocalLine2,
                AddressLocalLine3 = esModel.AddressLocalLine3,
                TaxId = esModel.CompanyTaxId,
                Branch = esModel.Branch,
                BranchCode = esModel.BranchCode,
                ContactPerson = esModel.ContactPerson,
                Email = esModel.Email,
                Mobile = esModel.Phone2,
                DefaultCreditDays = esModel.DefaultCreditDays,
                Office = esModel.Phone1,
                Fax = esModel.Fax,
                Website = esModel.Website,
                ShippingAddress = esModel.ShippingAddress,
                InternalNotes = esModel.InternalNotes,
                Remarks = esModel.Remarks,
                BankId = esModel.BankId,
                BankBranch = esModel.BankBranch,
                BankAccountNumber = esModel.BankAccountNumber,
                BankAccountType = esModel.BankAccountType,
                Media = esModel.GalleryId != null ? esModel.Media.ToContactMedia(currentProfile, esModel.GalleryId.Value) : null,
                ZipCode = esModel.ZipCode,
            };
        }
        /// <summary>
        /// Order is preserved, and a null item in the input becomes a null entry in the output
        /// because the single-item overload returns null for it.
        /// </summary>
        public static List<ContactResult> ToContactResult(this IEnumerable<ContactESModel> esModels, ICurrentProfile currentProfile)
        {
            List<ContactResult> list = new List<ContactResult>();
            foreach (ContactESModel item in esModels)
            {
                list.Add(ToContactResult(item, currentProfile));
            }
            return list;
        }
        /// <summary>
        /// Unlike the result, the view keeps the foreign name and address fields and GalleryId but
        /// carries no bank details or media. A null document yields null.
        /// </summary>
        public static ContactView ToContactView(this ContactESModel esModel)
        {
            if (esModel == null) return null;
            return new ContactView()
            {
                Id = esModel.GetId(),
                ContactType = esModel.ContactType,
                ContactGroup = esModel.ContactGroup,
                ContactCode = esModel.ContactCode,
                NameLocal = esModel.NameLocal,
                NameForeign = esModel.NameForeign,
                AddressLocal = esModel.AddressLocal,
                AddressLocalLine2 = esModel.AddressLocalLine2,
                AddressLocalLine3 = esModel.AddressLocalLine3,
                AddressForeign = esModel.AddressForeign,
                AddressForeignLine2 = esModel.AddressForeignLine2,
                AddressForeignLine3 = esModel.AddressForeignLine3,
                CompanyTaxId = esModel.CompanyTaxId,
                Branch = esModel.Branch,
                BranchCode = esModel.BranchCode,
                ContactPerson = esModel.ContactPerson,
                Email = esModel.Email,
                Phone2 = esModel.Phone2,
                DefaultCreditDays = esModel.DefaultCreditDays,
                Phone1 = esModel.Phone1,
                Fax = esModel.Fax,
                Websites = esModel.Website,
                ShippingAddress = esModel.ShippingAddress,
                InternalNotes = esModel.InternalNotes,
                Remarks = esModel.Remarks,
                GalleryId = esModel.GalleryId,
                ZipCode = esModel.ZipCode
            };
        }
        /// <summary>
        /// Each document maps one to one in input order, and a null entry stays null in the
        /// returned list.
        /// </summary>
        public static List<ContactView> ToContactView(this IEnumerable<ContactESModel> esModels)
        {
            List<ContactView> list = new List<ContactView>();
            foreach (ContactESModel item in esModels)
            {
                list.Add(ToContactView(item));
            }
            return list;
        }
    }
}
