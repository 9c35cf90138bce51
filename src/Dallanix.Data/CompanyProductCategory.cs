/*
 * Link row that pairs a company with a product category id.
 */
namespace Dallanix.Data
{
    public partial class CompanyProductCategory
    {
        public long CompanyId { get; set; }
        public long ProductCategoryId { get; set; }
    }
}
