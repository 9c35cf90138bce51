/*
 * Role entity with a name, a sharing flag, an integer Permission and a PermissionAdvance string.
 */
namespace Dallanix.Data
{
    public partial class Role
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsShare { get; set; }
        public int Permission { get; set; }
        public string PermissionAdvance { get; set; }
    }
}
