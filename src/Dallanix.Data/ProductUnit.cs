/*
 * Maps a product unit with share and soft-delete flags. ProductList uses it as both main and sub
 * unit.
 */
using System.Collections.Generic;

namespace Dallanix.Data
{
    public partial class ProductUnit : Dallanix.Data.Interfaces.ICategory
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsShare { get; set; }
        public bool IsDelete { get; set; }

        public virtual ICollection<CompanyProductUnit> CompanyProductUnit { get; set; }
    }
}
