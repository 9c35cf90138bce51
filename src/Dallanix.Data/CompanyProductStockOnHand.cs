/*
 * The quantity on hand of one product for one company.
 */
namespace Dallanix.Data
{
    public partial class CompanyProductStockOnHand
    {
        public long CompanyId { get; set; }
        public long ProductId { get; set; }
        /// <summary>
        /// A decimal, so it can hold quantities that are not whole numbers.
        /// </summary>
        public decimal Quantity { get; set; }
    }
}
