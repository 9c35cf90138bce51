/*
 * Fills or normalizes fields on a Mongo document before storage. It sets timestamps and the VAT
 * rate, converts remarks for HTML display, clears the sales person id when the sales name matches
 * no user, and copies company header fields from a company record. Each method changes the
 * document in place and depends on no other.
 */
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Extensions
{
    public static class MongoDocumentExtensions
    {
        public static void PreloadDocumentData(this MongoDocument mongo, CreateUpdateMode mode, int vatRate)
        {
            // Create and StockTake set CreatedOn and ModifiedOn to the same local time. Other
            // modes touch only ModifiedOn, which keeps the creation time.
            if (mode == CreateUpdateMode.Create || mode == CreateUpdateMode.StockTake)
            {
                mongo.CreatedOn = mongo.ModifiedOn = DateTime.Now;
            }
            else
            {
                mongo.ModifiedOn = DateTime.Now;
            }
            mongo.VATRate = vatRate;

            // Only the platform's Environment.NewLine sequence is replaced with <br/>. Null or
            // whitespace-only remarks first become empty and then null, so they are always stored
            // as null.
            mongo.Remarks = !string.IsNullOrWhiteSpace(mongo.Remarks) ? mongo.Remarks.Replace(Environment.NewLine, "<br/>") : string.Empty;
            if (string.IsNullOrWhiteSpace(mongo.Remarks))
            {
                mongo.Remarks = null;
            }
        }

        public static void SetSalesPerson(this MongoDocument mongo, IList<User> _users)
        {
            string _saleName = mongo.SalesName;
            if (!string.IsNullOrEmpty(_saleName))
            {
                // Matches "Firstname Lastname", trimmed, against the trimmed SalesName,
                // case-sensitively. No match clears SalesId but keeps SalesName, and an empty
                // SalesName leaves SalesId unchanged.
                var saleName = _users.FirstOrDefault(u => string.Format("{0} {1}", u.Firstname, u.Lastname).Trim() == _saleName.Trim());
                if (saleName == null)
                {
                    mongo.SalesId = null;
                }
            }
        }

        public static void SetCompanyInfo(this IMongoDocument mongo, Company currentCompany)
        {
            mongo.CompanyNameEn = currentCompany.NameForeign;
            mongo.CompanyAddressEn = currentCompany.AddressForeign;
            mongo.CompanyAddressLine2En = currentCompany.AddressForeignLine2;
            mongo.CompanyAddressLine3En = currentCompany.AddressForeignLine3;
            mongo.BranchEn = currentCompany.BranchForeign;

            mongo.CompanyName = currentCompany.NameLocal;
            mongo.CompanyAddress = currentCompany.AddressLocal;
            mongo.CompanyAddressLine2 = currentCompany.AddressLocalLine2;
            mongo.CompanyAddressLine3 = currentCompany.AddressLocalLine3;
            mongo.Branch = currentCompany.Branch;

            // A branch code prefixes both names after a space, for example code 00001 with branch
            // Head Office gives "00001 Head Office". An empty foreign branch leaves BranchEn as
            // the code plus a trailing space.
            if (!string.IsNullOrWhiteSpace(currentCompany.BranchCode))
            {
                mongo.Branch = currentCompany.BranchCode + " " + mongo.Branch;
                mongo.BranchEn = currentCompany.BranchCode + " " + (!string.IsNullOrWhiteSpace(mongo.BranchEn) ? mongo.BranchEn : string.Empty);
            }

            mongo.CompanyTaxId = currentCompany.CompanyTaxId;
            // Phone1 becomes the document's Phone and Phone2 becomes its Mobile.
            mongo.Phone = currentCompany.Phone1;
            mongo.Mobile = currentCompany.Phone2;
            mongo.Fax = currentCompany.Fax;
            mongo.CompanyWebsite = currentCompany.Websites;
            mongo.Address = currentCompany.Address;
            mongo.ProvinceId = currentCompany.ProvinceId;
            mongo.AmphurId = currentCompany.AmphurId;
            mongo.DistrictId = currentCompany.DistrictId;
            mongo.ZipCode = currentCompany.ZipCode;
        }

    }
}
