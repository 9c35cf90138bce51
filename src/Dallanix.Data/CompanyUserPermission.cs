/*
 * Company user permission row that holds only its id and company id.
 */
namespace Dallanix.Data
{
    public partial class CompanyUserPermission
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
    }
}
