/*
 * Turns stored inventory movement records into stock card rows for display, and supplies per-unit
 * discount arithmetic. ToGridRecord projects each record, using GetDocumentSerial and GetReason to
 * build text for the current thread's culture, and hides sell prices according to the current
 * profile's permissions. The two discount helpers stand apart from the projection and round their
 * results to eight decimal places.
 */
using System.Collections.Generic;
using System.Linq;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Resources;
using Dallanix.Logic.Models;
using System;
using Core.Extensions;

namespace Dallanix.Logic.Extensions
{
	public static class ProductInventoryExtensions
	{
		public static IList<StockCard> ToGridRecord(this List<MongoProductInventory> mongoProductInventory, ICurrentProfile currentProfile)
		{
			// Outgoing sale documents; only rows of these types can have their prices hidden.
			var productOutType = new List<InventoryType> { InventoryType.Order, InventoryType.InvoiceEx, InventoryType.Delivery };

			// Quantity, UnitPrice and Total are rounded to four places away from zero, so 1.23455
			// becomes 1.2346. For the outgoing types, a user without Sell_EditPrice but with
			// Sell_InputDiscountPrice sees UnitPrice and Total as 0. Otherwise UnitPrice is net of
			// the per-unit discount, and Total multiplies it by DocumentQuantity, not by Quantity.
			return mongoProductInventory.Select(p => new StockCard
			{
				Id = p.Id,
				ProductId = p.ProductId,
				ProductName = p.ProductName,
				UnitName = p.UnitName,
				Date = p.PublishedOn,
				DocumentSerial = GetDocumentSerial(p),
				Quantity = Math.Round(p.Quantity, 4, MidpointRounding.AwayFromZero),
				UnitPrice = (productOutType.Contains(p.Type) && !currentProfile.HasPermission(ModulePermissionAdvance.Sell_EditPrice)
					&& currentProfile.HasPermission(ModulePermissionAdvance.Sell_InputDiscountPrice) ? 0M : Math.Round(p.UnitPrice - p.Discount, 4, MidpointRounding.AwayFromZero)),
				Total = (productOutType.Contains(p.Type) && !currentProfile.HasPermission(ModulePermissionAdvance.Sell_EditPrice)
					&& currentProfile.HasPermission(ModulePermissionAdvance.Sell_InputDiscountPrice) ? 0M : Math.Round(p.DocumentQuantity * (p.UnitPrice - p.Discount), 4, MidpointRounding.AwayFromZero)),
				Remaining = p.StockOnHand,
				InventoryType = p.Type,
				Reason = p.Reason ?? AdjustInventoryReason.None,
				Remarks = p.Remarks,
				ContactName = p.ContactName,
				IsOverSold = p.IsOverSold,
				ReasonDescription = GetReason(p)
			}).ToList();
		}

		public static string GetDocumentSerial(this MongoProductInventory mongoProductInventory)
		{
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower();
			var serial = string.Empty;
			// Brought-forward rows have no document, so a fixed label replaces the serial: Thai
			// text when the culture's two-letter code is th, English otherwise.
			if (mongoProductInventory.Type == InventoryType.BroughtForward || mongoProductInventory.Type == InventoryType.BroughtForwardAdjust)
			{
				serial = culture == "th" ? "ยอดตั้งต้น" : "Brought Forward";
			}
			else
			{
				serial = mongoProductInventory.DocumentSerial;
			}
			return serial;
		}

		/// <summary>
		/// Only adjustment rows get a description; every other type returns an empty string.
		/// </summary>
		static string GetReason(MongoProductInventory mongoProductInventory)
		{
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower();
			var reason = string.Empty;
			if (mongoProductInventory.Type == InventoryType.AdjustmentIn)
			{					
				reason = culture == "th" ? "ปรับเพิ่ม - " : "Adjust in - ";
				// Reason Other appends the user's free text, any other reason appends its enum
				// name translated through the inventory resources, and no reason leaves only the
				// prefix.
				if (mongoProductInventory.Reason.HasValue && mongoProductInventory.Reason.Value == AdjustInventoryReason.Other) {
						reason += string.IsNullOrWhiteSpace(mongoProductInventory.ReasonDescription) ? string.Empty : mongoProductInventory.ReasonDescription;
				} else if(mongoProductInventory.Reason.HasValue) {
						reason += LblInventory.ResourceManager.TranslateResource(mongoProductInventory.Reason.ToString(), culture == "th" ? CultureType.TH : CultureType.EN);
				}
			}
			else if (mongoProductInventory.Type == InventoryType.AdjustmentOut)
			{
				reason = culture == "th" ? "ปรับลด - " : "Adjust out - ";
				if (mongoProductInventory.Reason.HasValue && mongoProductInventory.Reason.Value == AdjustInventoryReason.Other)
				{
					reason += string.IsNullOrWhiteSpace(mongoProductInventory.ReasonDescription) ? string.Empty : mongoProductInventory.ReasonDescription;
				}
				else if (mongoProductInventory.Reason.HasValue)
				{
					reason += LblInventory.ResourceManager.TranslateResource(mongoProductInventory.Reason.ToString(), culture == "th" ? CultureType.TH : CultureType.EN);
				}
			}
			return reason;
		}

		public static decimal GetProductDiscount(this decimal discount, decimal productsum, decimal allproductsum, decimal quantity = 1)
		{
			var result = new decimal(0.00000001);
			// A zero total or quantity is replaced by 1, so the division below cannot fail.
			allproductsum = (allproductsum == 0 ? 1 : allproductsum);
			quantity = (quantity == 0 ? 1 : quantity);
			// Spreads a document discount over a line by the line's share of the total, then per
			// unit: a discount of 100 on a line of 300 out of 1000 with quantity 3 gives 0.3 × 100
			// / 3 = 10.
			result = productsum / allproductsum * discount / quantity;
			// Formatting and then parsing rounds the result to eight decimal places.
			return decimal.Parse(result.ToString("0.00000000"));
		}

		/// <summary>
		/// discountType : 1 = percent, others amount.
		/// </summary>
		public static decimal GetProductInlineDiscount(this decimal pricePerUnit, decimal discount, int discountType, decimal quantity)
		{
			var result = new decimal(0.00000001);
			quantity = (quantity == 0 ? 1 : quantity);
			// Type 1 takes a percentage of the unit price, so 10 on 250 gives 25; any other type
			// splits an amount across the quantity, so 60 over 4 gives 15.
			result = discountType == 1 ? pricePerUnit * (discount / 100) : discount / quantity;
			return decimal.Parse(result.ToString("0.00000000"));
		}
	}
}
