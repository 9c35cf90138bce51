/*
 * Shapes for the batch tax filing screen. The initial form carries separate buy and sell lists,
 * with their counts and value and VAT totals, a brought-forward amount and a sequence number. The
 * list result pages saved filings and carries their overall totals.
 */
using System.Collections.Generic;
using System.Web;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// ListBuy holds PurchaseTaxResult rows while ListSell holds BatchTaxFilingItem rows, so the
    /// two sides use different element types.
    /// </summary>
    public class BatchTaxFilingInitialForm
    {
        public BatchTaxFilingInitialForm()
        {
            // Page defaults to 1 when nothing else is set.
            CurrentPage = 1;
        }

        public IEnumerable<PurchaseTaxResult> ListBuy { get; set; }
        public IEnumerable<BatchTaxFilingItem> ListSell { get; set; }
        public int TotalBuy { get; set; }
        public int TotalSell { get; set; }
        public int CurrentPage { get; set; }
        public decimal TotalBuyValue { get; set; }
        public decimal TotalBuyVatValue { get; set; }
        public decimal TotalSellValue { get; set; }
        public decimal TotalSellVatValue { get; set; }
        public decimal BroughtForward { get; set; }
        public int No { get; set; }
    }
}

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Page of saved filings, with the total count and summed value and VAT.
    /// </summary>
    public class BatchTaxFilingListResult
	{
		public BatchTaxFilingListResult()
		{
		    CurrentPage = 1;
		}
        public IEnumerable<BatchTaxFilingResult> List { get; set; }
        public int Total { get; set; }
        public int CurrentPage { get; set; }
        public decimal TotalValue { get; set; }
        public decimal TotalVatValue { get; set; }
    }
}
