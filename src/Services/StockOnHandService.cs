/*
 * Reads and changes per-product stock quantities for the company of the current profile, through
 * one data handler for stock rows. Every query filters on the current company's Id, so rows of
 * other companies are not read or changed. CreateUpdateStockOnHand overwrites quantities in bulk,
 * and Adjust adds or subtracts for one product; both create a row when a product has none.
 * CheckInventories compares requested quantities with stored stock and throws one warning
 * exception that lists every short product.
 */
#region

using Dallanix.Data;
using Dallanix.Logic.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dallanix.Data.Exceptions;

#endregion

namespace Dallanix.Logic.Services
{
    public class StockOnHandService : IStockOnHandService
    {
        #region Private field
        IDataHandler<CompanyProductStockOnHand> _stockOnHandDataHandler;
        ICurrentProfile _currentProfile;
        #endregion

        #region Construction
        public StockOnHandService(ICurrentProfile currentProfile, IDataHandler<CompanyProductStockOnHand> stockOnHandDataHandler)
        {
            _stockOnHandDataHandler = stockOnHandDataHandler;
            _currentProfile = currentProfile;
        }

        #endregion
    public IList<CompanyProductStockOnHand> FindStockOnHand(params long[] productIds)
    {
        // The empty include array requests no related data, and an empty productIds matches no
        // rows.
        return this._stockOnHandDataHandler.FindList(s => s.CompanyId == this._currentProfile.Company.Id && productIds.Contains(s.ProductId), new Expression<Func<CompanyProductStockOnHand, object>>[0]);
    }

    public bool CreateUpdateStockOnHand(Dictionary<long, decimal> productQuantities)
    {
        List<CompanyProductStockOnHand> _newStocks = new List<CompanyProductStockOnHand>();
        List<CompanyProductStockOnHand> _updatedStocks = new List<CompanyProductStockOnHand>();
      

        // All existing rows are fetched in one query and matched in memory below, instead of one
        // lookup per product.
        IList<CompanyProductStockOnHand> stockOnHandList = this._stockOnHandDataHandler.FindList(s => s.CompanyId == this._currentProfile.Company.Id && productQuantities.Keys.Contains(s.ProductId), new Expression<Func<CompanyProductStockOnHand, object>>[0]);

        productQuantities.ToList().ForEach(delegate (KeyValuePair<long, decimal> product)
        {
            var _stock = stockOnHandList.Where(p => p.ProductId == product.Key).FirstOrDefault();

            if (_stock == null)
            {
                _stock = new CompanyProductStockOnHand()
                {
                    CompanyId = this._currentProfile.Company.Id,
                    ProductId = product.Key
                };

                _newStocks.Add(_stock);
            }
            else _updatedStocks.Add(_stock);

            // The dictionary value replaces the stored quantity rather than adding to it: a row
            // holding 10 with an entry of 4 ends at 4.
            _stock.Quantity = product.Value;

        });

        // New and existing rows go to two separate Save calls, each with its own mode. The method
        // returns true whatever these calls return, unless one of them throws.
        this._stockOnHandDataHandler.Save(CreateUpdateMode.Add, _newStocks.ToArray());
        this._stockOnHandDataHandler.Save(CreateUpdateMode.Edit, _updatedStocks.ToArray());

        return true;
    }

    public virtual long Adjust(InventoryType _type, decimal quantity, ProductList productItem)
    {
        var stock = this.FindStockOnHand(productItem.Id).FirstOrDefault();
        var saveMode = stock == null ? CreateUpdateMode.Add : CreateUpdateMode.Edit;

        if (stock == null)
            stock = new CompanyProductStockOnHand
            {
                CompanyId = this._currentProfile.Company.Id,
                ProductId = productItem.Id
            };

        // Receive adds and any other type subtracts: a row holding 10 becomes 13 on a Receive of 3
        // and 7 on an Issue of 3. The result is stored as computed, including negative values.
        if (_type == InventoryType.Receive)
            stock.Quantity += quantity;
        else
            stock.Quantity -= quantity;

        // The row is saved in Add mode only when it was newly created, otherwise in Edit mode.
        this._stockOnHandDataHandler.Save(saveMode, stock );
        // The return value is always 0, whatever was saved.
        return 0;
    }

    public void CheckInventories(InventoryType _type, List<StockChangeItem> _stockChange)
    {
        List<StockChangeItem> notEnoughStocks = new List<StockChangeItem>();
        List<StockChangeItem> stockCheckList = new List<StockChangeItem>();

        // With an empty list no query runs, the short list stays empty and nothing is thrown.
        if (_stockChange.Count() > 0)
        {
            List<long> _productIds = _stockChange.Select(s => s.Id).ToList();

            // Filtered by company, like FindStockOnHand.
            IList<CompanyProductStockOnHand> productStockList = this._stockOnHandDataHandler.FindList(s => s.CompanyId == this._currentProfile.Company.Id && _productIds.Contains(s.ProductId));
           
            if (_type == InventoryType.Issue)//เช็คสต็อก
            {
                #region เช็คสต้อก(Issue)

                // Only items flagged IsUpdate are checked. Available stock is the stored quantity
                // plus the item's TempQuantity, or 0 when the product has no row. For example,
                // stored 5, TempQuantity 2 and requested 8 give 7 available, so the item is short.
                stockCheckList = _stockChange.Where(s => s.IsUpdate)
                        .GroupJoin(productStockList,
                        p => p.Id,
                        s => s.ProductId,
                        (p, group1) => new
                        {
                            p,
                            group1
                        }).SelectMany(a => a.group1.DefaultIfEmpty(), (a, g1) => new StockChangeItem
                        {
                            Id = a.p.Id,
                            Name = a.p.Name,
                            IsEnough = a.p.Quantity <= (g1 == null ? 0 : g1.Quantity + a.p.TempQuantity),
                            AvailableQuantity = g1 == null ? 0 : g1.Quantity + a.p.TempQuantity,
                            Quantity = a.p.Quantity
                        }).ToList();
                #endregion
            }
            else //ยกเลิกเอกสาร หรือ แก้ไขเอกสารขาย
            {
                #region ยกเลิกเอกสาร หรือ แก้ไขเอกสารขาย(Receive)

                // Every item is checked here. Available stock is the stored quantity minus
                // TempQuantity, plus Quantity unless the item is marked IsDelete. For example,
                // stored 3, TempQuantity 5 and Quantity 1 give -1, or -2 with IsDelete, and any
                // negative result marks the item short. In both branches a product with several
                // stock rows yields one entry per row.
                stockCheckList = _stockChange
                    .GroupJoin(productStockList,
                    p => p.Id,
                    s => s.ProductId,
                    (p, group1) => new
                    {
                        p,
                        group1
                    }).SelectMany(a => a.group1.DefaultIfEmpty(), (a, g1) => new StockChangeItem
                    {
                        Id = a.p.Id,
                        Name = a.p.Name,
                        IsEnough = ((g1 == null ? 0 : g1.Quantity) - a.p.TempQuantity + (a.p.IsDelete ? 0 : a.p.Quantity)) >= 0,
                        AvailableQuantity = (g1 == null ? 0 : g1.Quantity) - a.p.TempQuantity + (a.p.IsDelete ? 0 : a.p.Quantity),
                        Quantity = a.p.Quantity
                    }).ToList();

                #endregion
            }
            //เช็คสินค้าสต็อกที่ไม่พอ
            notEnoughStocks = stockCheckList.Where(a => !a.IsEnough).ToList();
        }

        if (notEnoughStocks.Count > 0)
        {

            #region  show not enough stock messages

            // Short items are numbered from 1 in list order and joined with HTML line breaks under
            // a header chosen by inventory type. They are thrown as a single warning
            // FlowDataException, so the caller receives every short product at once.
            int j = 1;
            List<string> _itemList = new List<string>();
            notEnoughStocks.ForEach(delegate (StockChangeItem i)
            {
                _itemList.Add(string.Format(Dallanix.Data.Resources.LblInventory.ItemAmountRemain, j, i.Name, i.AvailableQuantity));
                j++;
            });

            var _msgLine = string.Join("<br />", _itemList.ToArray());
            var _fullMessage = string.Format(
                (_type == InventoryType.Issue ?
                Dallanix.Data.Resources.LblInventory.NotEnoughStock :
                Dallanix.Data.Resources.LblInventory.NotEnoughStockForUpdate) + "<br />{0}"
                , _msgLine);
            throw new FlowDataException(MessageTypes.Warning, InventoryExceptionCode.NotEnoughFoStockOnCreation, _fullMessage);
            #endregion

        }
    }
    }
}
