/*
 * Offers four ways to add or update a company's subscription, each keyed by company and user id
 * and reporting success as a bool. The routes are a charge token, a slip image, a coupon serial
 * whose package id defaults to 0, and an OTP check with phone and email.
 */
using Dallanix.Data;

namespace Dallanix.Logic.Interfaces
{
    public interface IMyCompanySubscriptionLogic
    {
        bool AddSubscriptionByChargeOmise
        (long companyId,
            long userId,
            int newPackageId,
            PackageType packageId,
            string couponCode,
            string omiseToken);

        bool AddSubscriptionBySlipImage
        (long companyId,
            long userId,
            int newPackageId,
            PackageType packageId,
            string couponCode,
            string thumb);

        bool AddSubscriptionBySerialNumber
        (long companyId,
            long userId,
            string couponCode,
            int newPackageId = 0);

        bool UpdateSubscriptionByAIS
        (long companyId,
            long userId,
            string otp,
            string phoneNumber,
            string email);
    }
}
