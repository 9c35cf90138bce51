/*
 * Treats two product items as the same when both Id and No match. The hash adds the two fields'
 * hashes, so matching items always hash alike.
 */
using System.Collections.Generic;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Helpers
{
    class ProductItemComparer : IEqualityComparer<ProductItem>
    {
        public bool Equals(ProductItem x, ProductItem y)
        {
            return (x.Id == y.Id && x.No == y.No);
        }

        public int  GetHashCode(ProductItem obj)
        {
            return obj.Id.GetHashCode() + obj.No.GetHashCode();
        }
    }
}
