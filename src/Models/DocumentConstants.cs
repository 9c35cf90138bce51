/*
 * Supplies fixed values and option lists for document screens. Each enum-based method turns every
 * member of an enum into a ListItem: the text comes from a resource lookup by member name, and the
 * value is the member's integer as a string. The lists are built lazily with LINQ, so labels
 * resolve only when the caller enumerates them. Nothing is cached between calls.
 */
using Core;
using Dallanix.Data;
using Dallanix.Data.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// App Level Document Constants.
    /// </summary>
    public class DocumentConstants
    {
        /// <summary>
        /// A getter-only property that returns the same literal key on every read.
        /// </summary>
        public static string ShippingFee { get { return "shippingfee"; } }
        /// <summary>
        /// Withholding Tax List.
        /// </summary>
        /// <returns></returns>
        public static List<double> GetWithHoldingTaxList()
        {
            // Builds a new list on each call, so a caller can change its copy without affecting
            // others. It holds seven ascending rates, from 0.75 to 15, as double values rather
            // than decimal.
            return new List<double>()
               {
                   0.75,1,2,3,5,10,15
               };
        }

        /// <summary>
        /// Tax Type List .PND1 - PND50
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ListItem> GetTaxType()
        {
            // Cast<int> unboxes each member, which needs TaxType to have int as its underlying
            // type. If the resource has no entry for a member name, that item's Text is null.
            return Enum.GetValues(typeof(TaxType)).Cast<int>().Select(e => new ListItem
            {
                Text = LblWithholdingTax.ResourceManager.GetString(Enum.GetName(typeof(TaxType), e)),
                Value = e.ToString()
            });
        }

        /// <summary>
        /// Income Tax List.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ListItem> GetWithholdingTaxType()
        {
            // Works like GetTaxType, but over IncomeType, and uses the same withholding-tax
            // resource for labels.
            return Enum.GetValues(typeof(IncomeType)).Cast<int>().Select(e => new ListItem
            {
                Text = LblWithholdingTax.ResourceManager.GetString(Enum.GetName(typeof(IncomeType), e)),
                Value = e.ToString()
            });
        }

        /// <summary>
        /// Entity List.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ListItem> GetEntity()
        {
            // Works like GetTaxType, but over Entity, and uses the same withholding-tax resource
            // for labels.
            return Enum.GetValues(typeof(Entity)).Cast<int>().Select(e => new ListItem
            {
                Text = LblWithholdingTax.ResourceManager.GetString(Enum.GetName(typeof(Entity), e)),
                Value = e.ToString()
            });
        }

        /// <summary>
        /// Inventory List.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ListItem> GetInventoryType()
        {
            // Keeps only the Start and Add members, so the list holds at most two items. Its
            // labels come from the inventory resource rather than the withholding-tax one.
            return Enum.GetValues(typeof(InventoryType)).Cast<int>().Where(e => e == (int)InventoryType.Start || e == (int)InventoryType.Add)
                .Select(e => new ListItem
                {
                    Text = LblInventory.ResourceManager.GetString(Enum.GetName(typeof(InventoryType), e)),
                    Value = e.ToString()
                });
        }


    }
}
