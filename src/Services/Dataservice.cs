/*
 * Provides data access for contact bank accounts, banks, company tags, packages and coupons, with
 * one injected data handler per entity type. It also defines DeleteCache, a small holder that
 * pairs a document type with a document id. Reads return materialized lists. Bank account writes
 * only stamp timestamps or the IsDelete flag on the object passed in, then call the handler's
 * SaveChanges and turn its result into a bool with Convert.ToBoolean. Coupon lookup checks the
 * match and reports each failed check by throwing.
 */
#region

using Dallanix.Data;
using Dallanix.Data.Exceptions;
using Dallanix.Logic.Interfaces;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

#endregion

namespace Dallanix.Logic.Services
{
    public class DeleteCache
    {
        #region Field

        public DocumentTypes DocumentType { get; set; }
        public long DocumentId { get; set; }

        #endregion

        #region Construction

        public DeleteCache()
        {

        }

        #endregion
    }

    public class DataService
    {
        #region Private Field

        IDataHandler<ContactBankAccount> _contactBankAccountHandler;
        IDataHandler<PackageList> _packageHandler;
        IDataHandler<Coupon> _couponHandler;
        IDataHandler<Bank> _bankHandler;
        IDataHandler<CompanyTag> _companyTagHandler;

        #endregion


        #region Construction
        public DataService(IDataHandler<ContactBankAccount> contactBankAccountHandler,
            IDataHandler<PackageList> packageHandler,
            IDataHandler<Coupon> couponHandler,
            IDataHandler<Bank> bankHandler,
            IDataHandler<CompanyTag> companyTagHandler)
        {
            _contactBankAccountHandler = contactBankAccountHandler;
            _packageHandler = packageHandler;
            _couponHandler = couponHandler;
            _bankHandler = bankHandler;
            _companyTagHandler = companyTagHandler;
        }
        #endregion

        public List<ContactBankAccount> FindContactBankAccount(Company currentCompany)
        {
            // Only the given company's accounts are returned, and soft-deleted ones (IsDelete
            // true) are left out.
            return
                this._contactBankAccountHandler.FindList(x => x.CompanyId == currentCompany.Id && !x.IsDelete)
                    .ToList();
        }

        public bool RemoveBankAccount(ContactBankAccount contactBankAccount)
        {
            // Deletion is soft: the row stays and is only flagged, which is why
            // FindContactBankAccount filters on IsDelete. The object itself is not handed to the
            // handler, so the result depends on SaveChanges alone.
            contactBankAccount.IsDelete = true;
            contactBankAccount.ModifiedOn = DateTime.Now;
            return Convert.ToBoolean(this._contactBankAccountHandler.SaveChanges());
        }

        public bool SaveBankAccount(CreateUpdateMode mode, ContactBankAccount contactBankAccount)
        {
            // CreatedOn is stamped only in Add mode and left unchanged on edit, while ModifiedOn
            // is refreshed in both modes.
            if (mode == CreateUpdateMode.Add)
            {
                contactBankAccount.CreatedOn = DateTime.Now;
            }

            contactBankAccount.ModifiedOn = DateTime.Now;
            return Convert.ToBoolean(this._contactBankAccountHandler.SaveChanges());
        }
        public List<Bank> FindBankList()
        {
            return this._bankHandler.FindList().ToList();
        }

        public List<CompanyTag> FindCompanyTagList()
        {
            return _companyTagHandler.FindList().ToList();
        }

        public List<PackageList> FindPackageById(int id)
        {
            return this._packageHandler.FindList(x => x.Id == id).ToList();
        }

        public Coupon FindCoupon(string couponCode)
        {
            // The code is trimmed and uppercased before matching, so " abc1 " is looked up as
            // "ABC1".
            Coupon coupon = this._couponHandler.Find(x => x.Code == couponCode.Trim().ToUpper());
            if (coupon == null)
            {
                throw new Exception("Coupon not found.");
            }

            // A coupon whose IsActive is already true is rejected, so only inactive coupons can be
            // returned.
            if (coupon.IsActive)
            {
                throw new Exception("Coupon activated.");
            }

            // The comparison is strict, so a coupon whose ExpiryDate equals the current time still
            // passes.
            if (DateTime.Now > coupon.ExpiryDate)
            {
                throw new Exception("Coupon expired.");
            }

            return coupon;
        }
    }
}
