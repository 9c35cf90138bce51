/*
 * Coupon kinds with implicit values: OneTime is 0, Upgrade 1 and DiscountPackage 2.
 */
namespace Dallanix.Data
{
    public enum CouponType
    {
        OneTime,
        Upgrade,
        DiscountPackage
    }
}
