/*
 * Treats product items as equal when their Id values are equal and hashes on Id alone, so no other
 * field affects matching.
 */
using System.Collections.Generic;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Helpers
{
    public class ProductItemEqualityComparer : IEqualityComparer<ProductItem>
    {
        public bool Equals(ProductItem x, ProductItem y)
        {
            return (x.Id == y.Id);
        }

        public int GetHashCode(ProductItem obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
