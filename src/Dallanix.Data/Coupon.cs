/*
 * Holds one coupon: its code, CouponType, an optional package id, a float discount, an expiry date
 * and an active flag.
 */
using System;

namespace Dallanix.Data
{
    public partial class Coupon
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public CouponType Type { get; set; }
        public int? PackageId { get; set; }
        public float Discount { get; set; }
        public DateTime ExpiryDate { get; set; }
        public bool IsActive { get; set; }
    }
}
