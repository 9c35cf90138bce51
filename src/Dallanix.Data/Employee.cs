/*
 * Employee entity, identified by a long Id.
 */
namespace Dallanix.Data
{
    public partial class Employee
    {
        public long Id { get; set; }
    }
}
