/*
 * Link row that pairs a company with a product id.
 */
namespace Dallanix.Data
{
    public partial class CompanyProduct
    {
        public long CompanyId { get; set; }
        public long ProductId { get; set; }
    }
}
