/*
 * Decides when two product items count as the same line, using nine fields: identifier, sell and
 * buy account ids, unit price, quantity, total, inline VAT and both discount fields. Sets,
 * dictionaries and LINQ calls that take an IEqualityComparer can use it. Equals and GetHashCode
 * read the same nine fields, so items that Equals accepts always get equal hashes. A field added
 * to one method must also be added to the other.
 */
using Dallanix.Data.Models.Mongo;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Helpers
{
    class BLRuleProductItemComparer : IEqualityComparer<ProductItem>
    {
        public bool Equals(ProductItem x, ProductItem y)
        {
            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(x, null)
                || Object.ReferenceEquals(y, null))
            {
                return false;
            }
            else if (x.Id.GetHashCode() != y.Id.GetHashCode())
            {
                return false;
            }else if (x.SellChartOfAccountId.GetHashCode() != y.SellChartOfAccountId.GetHashCode())
             {
                return false;
            }else if (x.BuyChartOfAccountId.GetHashCode() != y.BuyChartOfAccountId.GetHashCode())
            {
                return false;
            }else if (x.PricePerUnit.GetHashCode() != y.PricePerUnit.GetHashCode())
            {
                return false;
            }else if (x.Quantity.GetHashCode() != y.Quantity.GetHashCode())
            {
                return false;
            }else if (x.Total.GetHashCode() != y.Total.GetHashCode())
            {
                return false;
            }else if (x.InlineVatValue.GetHashCode() != y.InlineVatValue.GetHashCode())
            {
                return false;
            }else if (x.DiscountPerItemValue.GetHashCode() != y.DiscountPerItemValue.GetHashCode())
            {
                return false;
            }else if (x.DiscountPerItem.GetHashCode() != y.DiscountPerItem.GetHashCode())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null yields 0. Otherwise the id hash seeds a fold that multiplies by 23 and adds the
        /// next field's hash at each step.
        /// </summary>
        public int GetHashCode(ProductItem obj)
        {
            //Check whether the object is null
            if (Object.ReferenceEquals(obj, null)) return 0;

            //Get hash code for the Id field if it is not null.
            int hashItemId = unchecked(17 * 23 + obj.Id?.GetHashCode() ?? 0);

            //Calculate the hash code for the product.
            return (((((((hashItemId * 23 + obj.SellChartOfAccountId.GetHashCode())
                                   * 23 + obj.BuyChartOfAccountId.GetHashCode())
                                   * 23 + obj.PricePerUnit.GetHashCode())
                                   * 23 + obj.Quantity.GetHashCode())
                                   * 23 + obj.Total.GetHashCode())
                                   * 23 + obj.InlineVatValue.GetHashCode())
                                   * 23 + obj.DiscountPerItemValue.GetHashCode())
                                   * 23 + obj.DiscountPerItem.GetHashCode();
        }
    }
}
