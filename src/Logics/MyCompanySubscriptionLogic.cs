/*
 * Records a company's subscription purchase. An entry point picks a package, looks up an optional
 * coupon and lets the coupon replace the package. AddCompanySubscription then asks
 * FindLastSubscriptionWithRemainingDays how many days remain on the latest live subscription, adds
 * them to the new expiry date and saves a new row. After a successful save, a premium referral
 * conversion is logged for the signed-in user. A failed slip-image purchase deletes the uploaded
 * slip. Package settings are JSON, read with Newtonsoft for the current subscription and with
 * CustomJavaScriptSerializer for package rows.
 */
using Core;
using Core.Util;
using static Core.Util.FileUploadHelper;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Transactions;
using System.Web;

namespace Dallanix.Logic.Logics
{
    public class MyCompanySubscriptionLogic : IMyCompanySubscriptionLogic
    {
        IDataHandler<Company> _companyHandler;
        IDataHandler<User> _userHandler;
        IDataHandler<CompanySubscription> _subscriptionHandler;
        UserLogMongoHandler _userLogHandler;
        DataService _dataService;
        ICurrentProfile _currentProfile;
        ICurrentContext _context;

        public MyCompanySubscriptionLogic(ICurrentProfile currentProfile,
                                          IDataHandler<Company> companyHandler,
                                          IDataHandler<User> userHandler,
                                          UserLogMongoHandler userLogHandler,
                                          DataService dataService,
                                          IDataHandler<CompanySubscription> subscriptionHandler,
                                          ICurrentContext context
                                          )
        {
            this._currentProfile = currentProfile;
            this._companyHandler = companyHandler;
            this._userHandler = userHandler;
            this._subscriptionHandler = subscriptionHandler;
            this._userLogHandler = userLogHandler;
            this._dataService = dataService;
            this._context = context;
        }

        /// <summary>
        /// Works on the company and user from the current profile, not the companyId and userId
        /// arguments. PackageType.None is mapped to Site before the lookup. Only the package from
        /// the coupon tuple is kept, so the discounted price is not stored. The row is saved as
        /// WAIT_CONFIRMED with transaction id "ByImage".
        /// </summary>
        public bool AddSubscriptionBySlipImage(long companyId, long userId, int newPackageId, PackageType packageId, string couponCode, string thumb)
        {
            if (packageId == PackageType.None)
            {
                packageId = PackageType.Site;
            }
            var package = GetPackage(newPackageId, packageId);
            var coupon = GetCoupon(couponCode);
            package = UpdatePackageByCoupon(coupon, package).Item1;
            bool result = false;
            result = AddCompanySubscription(_currentProfile.Company, _currentProfile.User.Id, package, PackageStatus.WAIT_CONFIRMED, DateTime.Now, "ByImage", coupon);
            if (result)
            {
                _userLogHandler.UpgradePremiumReferralConversion(_currentProfile.User.Id);
                return result;
            }
            else
            {
                RemoveSlipPayment(thumb);
                return result;
            }
        }

        /// <summary>
        /// Loads the company and the active user from the arguments and saves the subscription as
        /// PAID with no transaction id. The referral conversion is still logged for the profile
        /// user rather than userId.
        /// </summary>
        public bool AddSubscriptionBySerialNumber(long companyId, long userId, string couponCode, int newPackageId = 0)
        {
            var CurrentCompany = _companyHandler.Find(c => c.Id == companyId && c.IsActive);
            var currentUser = _userHandler.Find(c => c.Id == userId && c.IsActive == 1);


            var package = GetPackage(newPackageId, PackageType.None);
            var coupon = GetCoupon(couponCode);
            package = UpdatePackageByCoupon(coupon, package).Item1;
            var result = AddCompanySubscription(CurrentCompany, currentUser.Id, package, PackageStatus.PAID, DateTime.Now, null, coupon);
            if (result)
            {
                _userLogHandler.UpgradePremiumReferralConversion(_currentProfile.User.Id);
            }
            return result;
        }

        public bool UpdateSubscriptionByAIS(long companyId, long userId, string otp, string phoneNumber, string email)
        {
            return false;
        }

        public bool AddSubscriptionByChargeOmise(long companyId, long userId, int newPackageId, PackageType packageId, string couponCode, string omiseToken)
        {
            return false;
        }

        /// <summary>
        /// Chooses the package id in three cases. An explicit newPackageId, say 5, wins. With 0 and
        /// a premium current package, the current package's own Id is reused. With 0 otherwise, the
        /// id comes from the packageId enum's hash code, which for an int-backed enum is its
        /// numeric value. FirstOrDefault yields null when no package matches.
        /// </summary>
        private PackageList GetPackage(int newPackageId = 0, PackageType packageId = PackageType.Site)
        {
            var configuration = Newtonsoft.Json.JsonConvert.DeserializeObject<PackageConfiguration>(_currentProfile.Subscription.PackageList.Configuration);

            PackageList package = null;

            if (newPackageId == 0 && configuration.IsPremiumPackage)
            {
                package = _dataService.FindPackageById(configuration.Id).FirstOrDefault();
            }
            else if (newPackageId == 0 && !configuration.IsPremiumPackage)
            {
                package = _dataService.FindPackageById(packageId.GetHashCode()).FirstOrDefault();
            }
            else
            {
                package = _dataService.FindPackageById(newPackageId).FirstOrDefault();
            }

            return package;
        }

        /// <summary>
        /// A null or empty code skips the lookup and returns null. A OneTime coupon is returned
        /// with IsActive set to true on the object.
        /// </summary>
        private Coupon GetCoupon(string couponCode)
        {
            Coupon coupon = null;
            if (!string.IsNullOrEmpty(couponCode))
            {
                coupon = _dataService.FindCoupon(couponCode);
            }
            if (coupon != null && coupon.Type == CouponType.OneTime)
            {
                coupon.IsActive = true;
            }
            return coupon;
        }
        /// <summary>
        /// Starts from the package's configured price. A coupon applies only when it is not active
        /// and its expiry is not yet past by a whole day. TimeSpan.Days truncates toward zero, so
        /// an expiry 12 hours ago gives 0 and is still accepted. An Upgrade coupon subtracts its
        /// discount, so 1000 minus 200 gives 800, taking the coupon's package price when PackageId
        /// is set. OneTime and DiscountPackage coupons swap in their package, keep the original
        /// price and throw without a PackageId. Other types change nothing.
        /// </summary>
        private Tuple<PackageList, float> UpdatePackageByCoupon(Coupon coupon, PackageList package)
        {
            var price = CustomJavaScriptSerializer.Deserialize<PackageConfiguration>(package.Configuration).Price;
            if (coupon != null)
            {
                int diffDate = coupon.ExpiryDate.Subtract(DateTime.Now).Days;
                if (diffDate >= 0 && !coupon.IsActive)
                {
                    switch (coupon.Type)
                    {
                        case CouponType.Upgrade:
                            if (coupon.PackageId.HasValue)
                            {
                                package = _dataService.FindPackageById(coupon.PackageId.GetValueOrDefault()).FirstOrDefault();
                                price = CustomJavaScriptSerializer.Deserialize<PackageConfiguration>(package.Configuration).Price - coupon.Discount;
                            }
                            else
                            {
                                price = price - coupon.Discount;
                            }

                            break;
                        case CouponType.OneTime:
                        case CouponType.DiscountPackage:
                            if (!coupon.PackageId.HasValue)
                            {
                                throw new Exception("coupon packageId not found.");
                            }
                            package = _dataService.FindPackageById(coupon.PackageId.GetValueOrDefault()).FirstOrDefault();
                            break;
                    }
                }
            }

            return new Tuple<PackageList, float>(package, price);

        }

        /// <summary>
        /// Does nothing for an empty thumb. Otherwise it builds the prefix
        /// "{companyId}/UpgradePaymentAttachment" and records the attachment path with the user
        /// log. For company 7 and thumb "x.jpg", that path is
        /// root/Media/7/UpgradePaymentAttachment/images/original.x.jpg.
        /// </summary>
        private void UploadSlipPayment(string thumb)
        {
            bool isUploadFile = false;
            if (!string.IsNullOrEmpty(thumb))
            {
                isUploadFile = true;
            }
            if (isUploadFile)
            {
                var imageSlip = new UploadedFileInfo();
                imageSlip.FileName = thumb;
                imageSlip.MediaType = MediaTypes.Image;

                var fileUploadSetting = new FileUploadSettings()
                {
                    PathPrefix = Path.Combine(_currentProfile.Company.Id.ToString(), "UpgradePaymentAttachment")
                };

                fileUploadSetting.SubPaths.Add(string.Empty, new UploadConfiguration() { Point = new System.Drawing.Point(2400, 2400), Compression = 80 });
                var thumbServerPath = Path.Combine(_context.RootPathProvider.GetRootPath(), "Media", fileUploadSetting.PathPrefix, "images", "original." + thumb);
                _userLogHandler.SavePaymentAttachment(thumbServerPath, "original." + thumb, _currentProfile.User.Id);
            }
        }
        /// <summary>
        /// Builds the slip's media path from the company id and the thumb name as given, without an
        /// "original." prefix, and deletes that file.
        /// </summary>
        private void RemoveSlipPayment(string thumb)
        {
            var thumbPath = "/Media/" + _currentProfile.Company.Id.ToString() + "/UpgradePaymentAttachment/images/" + thumb;
            var isDeleted = FileUploadHelper.DeletFile(thumbPath);
        }

        /// <summary>
        /// RemainingDays is an out-style result that is reset on every call. Subscriptions that are
        /// not canceled, expired or rejected are ordered by newest Id, and SkipRows is applied only
        /// when the list is longer than it. Days carry over only when TransactionDate is before the
        /// latest expiry. A future TransactionDate carries the whole previous term. Otherwise the
        /// days left from now are counted plus one, so 1.9 days gives 1 + 1 = 2. A FreeTrial
        /// package always carries 0.
        /// </summary>
        private CompanySubscription FindLastSubscriptionWithRemainingDays(Company CurrentCompany, DateTime TransactionDate, ref int RemainingDays, int SkipRows = 0)
        {
            RemainingDays = 0; //reset remaining days each time it call

            var listCompanySubscriptions = _subscriptionHandler.FindList(c => (c.PackageStatus != PackageStatus.CANCELED && c.PackageStatus != PackageStatus.EXPIRED && c.PackageStatus != PackageStatus.REJECTED), c => c.PackageList).OrderByDescending(o => o.Id).ToList();

            if (SkipRows >= 1 && listCompanySubscriptions.Count() > SkipRows)
            {
                listCompanySubscriptions = listCompanySubscriptions.Skip(SkipRows).ToList();
            }
            var lastSubscription = listCompanySubscriptions.FirstOrDefault();
            if (lastSubscription != null)  //restore old remaining days if any
            {
                if (TransactionDate < lastSubscription.ExpirationDate) //old payment are exactly previous package
                {
                    var subConfiguration = Core.CustomJavaScriptSerializer.Deserialize<PackageConfiguration>(lastSubscription.PackageList.Configuration);
                    var now = DateTime.Now;
                    var expirationDate = lastSubscription.ExpirationDate;
                    if (TransactionDate > now) //manual date by admin which mean NOW still inside period
                    {
                        var timeSpan = expirationDate.Subtract(lastSubscription.TransactionDate);
                        RemainingDays = timeSpan.Days;
                    }
                    else
                    {
                        var timeSpan = expirationDate.Subtract(now);   //1.9 days --> by .Days  =  1
                        RemainingDays = timeSpan.Days + 1; //add 1 day because truncate like 1.9 to 1 
                    }
                }
                if (lastSubscription.PackageList.PackageName.Equals("FreeTrial"))
                {
                    RemainingDays = 0; //Force restore remain days to 0
                }
            }
            return lastSubscription;
        }

        /// <summary>
        /// The new expiry is TransactionDate plus the package's Days plus any carried days. A
        /// 30-day package with 5 days remaining ends 35 days after the transaction. Days records
        /// the carried amount and is 0 when there is no prior subscription or the transaction falls
        /// after its expiry. It returns whether Save added a row.
        /// </summary>
        private bool AddCompanySubscription(Company company, long userId, PackageList package, PackageStatus status, DateTime TransactionDate, string TransactionId = null, Coupon coupon = null)
        {
            int RemainingDays = 0;
            var lastSubscription = FindLastSubscriptionWithRemainingDays(company, TransactionDate, ref RemainingDays);

            var subConfiguration = Core.CustomJavaScriptSerializer.Deserialize<PackageConfiguration>(package.Configuration); ;
            var startDate = TransactionDate;
            var expirationDate = startDate.AddDays(subConfiguration.Days);
            var now = DateTime.Now;

            CompanySubscription subscription = new CompanySubscription()
            {
                CompanyId = company.Id,
                PaidBy = userId,
                PackageId = package.Id,
                PackageStatus = status,
                TransactionId = TransactionId,
                TransactionDate = TransactionDate,
                ExpirationDate = expirationDate.AddDays(lastSubscription == null ? 0 : RemainingDays),
                CouponId = coupon?.Id,
                CreatedOn = DateTime.Now,
                ModifiedOn = DateTime.Now,
                Days = (lastSubscription == null || TransactionDate > lastSubscription.ExpirationDate) ? 0 : RemainingDays
            };
            subscription.ModifiedOn = DateTime.Now;
            subscription.CreatedOn = DateTime.Now;

            return _subscriptionHandler.Save(CreateUpdateMode.Add, subscription) > 0;
        }



    }
}
