using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.Mongo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix.Logic.Extensions
{
	public static class ProductExtensions
	{
		public static IList<StockChangeItem> ToStockChangeItem(this List<ProductItem> _productItems)
		{
			// Only product rows with an id become stock items; services and unsaved rows are
			// dropped.
			return _productItems.Where(pi => pi.Id != null && pi.Type == ProductTypes.Product).Select(p => new StockChangeItem
			{
				Id = Int64.Parse(p.Id.ToString()),
				Name = p.Name,
				RowIndex = p.No,
				IsUpdate = true,
				PricePerUnit = Convert.ToDecimal(p.PricePerUnit),
				Quantity = Convert.ToDecimal(p.Quantity),
				TempQuantity = 0,
				AllowOverSold = p.AllowOverSold
			}).ToList();
		}

		/// <summary>
		/// Compares the stored stock lines (this list) with the incoming ones, matched on product
		/// and row as the SQL stock rows are. The flag, as the adapter passes it, is true when the
		/// document date is unchanged; when it is false every kept line is changed, since its rows
		/// take the new date. A changed or new line carries its stored quantity (0 when new) in
		/// TempQuantity; a stored line gone from the document is deleted with quantity 0.
		/// </summary>
		public static IList<StockChangeItem> GetChangedStockItem(this List<ProductItem> _currentProductItems, List<ProductItem> _productItems, bool isDateChanged = false)
		{
			var origin = _currentProductItems.ToStockChangeItem();
			var current = _productItems.ToStockChangeItem();
			var changes = current.Select(c =>
			{
				var o = origin.FirstOrDefault(s => s.Id == c.Id && s.RowIndex == c.RowIndex);
				c.TempQuantity = o == null ? 0 : o.Quantity;
				c.IsUpdate = o == null || !isDateChanged || o.Quantity != c.Quantity || o.PricePerUnit != c.PricePerUnit;
				return c;
			}).Where(c => c.IsUpdate).ToList();

			changes.AddRange(origin.Where(o => !current.Any(c => c.Id == o.Id && c.RowIndex == o.RowIndex)).Select(o =>
			{
				o.IsDelete = true;
				o.TempQuantity = o.Quantity;
				o.Quantity = 0;
				return o;
			}));
			return changes;
		}

		public static VatTypes GetSellVatType(this ProductListView product)
		{
			return GetVatType(product.IsVat, product.VatRate);
		}

		public static VatTypes GetBuyVatType(this ProductListView product)
		{
			// A missing buy VAT rate counts as 0, which maps to ZeroRate when IsBuyVat is false
			// and Nonvat when true.
			return GetVatType(product.IsBuyVat, product.BuyVatRate.GetValueOrDefault());
		}

		public static VatTypes GetSellVatType(this Data.ProductList product)
		{
			return GetVatType(product.IsVat, product.VatRate);
		}

		public static VatTypes GetBuyVatType(this Data.ProductList product)
		{
			return GetVatType(product.IsBuyVat, product.BuyVatRate);
		}


		/// <summary>
		/// Mapping: rate above 0 gives VatSale when the flag is false and Vat7 when true; rate 0
		/// gives ZeroRate when false and Nonvat when true.
		/// </summary>
		private static VatTypes GetVatType(bool IsVat, int VatRate)
		{
			if (!IsVat && VatRate > 0) return VatTypes.VatSale;
			if (IsVat && VatRate > 0) return VatTypes.Vat7;
			if (!IsVat && VatRate == 0) return VatTypes.ZeroRate;
			return VatTypes.Nonvat;
		}

		/// <summary>
		/// Returns the flag GetVatType reads for each type, so VatType and IsVat/VatRate
		/// round-trip.
		/// </summary>
		public static bool IsVat(this VatTypes vatTypes)
		{
			switch (vatTypes)
			{
				case VatTypes.VatSale:
					return false;
				case VatTypes.Vat7:
					return true;
				case VatTypes.Nonvat:
					return true;
				case VatTypes.ZeroRate:
					return false;
				default:
					return false;
			}
		}

		/// <summary>
		/// Gives 7 for both rate-bearing types and 0 otherwise, matching the rate test in
		/// GetVatType.
		/// </summary>
		public static int VatRate(this VatTypes vatTypes)
		{
			switch (vatTypes)
			{
				case VatTypes.VatSale:
					return 7;
				case VatTypes.Vat7:
					return 7;
				case VatTypes.Nonvat:
					return 0;
				case VatTypes.ZeroRate:
					return 0;
				default:
					return 0;
			}
		}
	}
}
