/*
 * Holds an auto key history row's id and its owning company id.
 */
namespace Dallanix.Data.Models
{
    public partial class AutoKeyHistory
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
    }
}
