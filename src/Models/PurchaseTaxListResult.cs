/*
 * Page of purchase tax rows with their count and summed value and VAT; CurrentPage defaults to 1
 * in the constructor.
 */
using Dallanix.Logic.Interfaces;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    public class PurchaseTaxListResult
    {
        public PurchaseTaxListResult()
        {
            CurrentPage = 1;
        }
        public IEnumerable< PurchaseTaxResult > List { get; set; }
        public int Total { get; set; }
        public int CurrentPage { get; set; }
        public decimal TotalValue { get; set; }
        public decimal TotalVatValue { get; set; }
    }
}
