/*
 * Link row that pairs a company with a product unit id.
 */
namespace Dallanix.Data
{
    public partial class CompanyProductUnit
    {
        public long CompanyId { get; set; }
        public long ProductUnitId { get; set; }
    }
}
