/*
 * One subscription period of a company: the package, its status, who paid, the transaction, the
 * expiry date, an optional coupon and a day count.
 */
using System;

namespace Dallanix.Data
{
    public partial class CompanySubscription
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public long PaidBy { get; set; }
        public int PackageId { get; set; }
        public PackageStatus PackageStatus { get; set; }
        public string TransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        /// <summary>
        /// Nullable, so a subscription bought without a coupon keeps this null.
        /// </summary>
        public long? CouponId { get; set; }
        public int Days { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }

        public virtual PackageList PackageList { get; set; }
    }
}
