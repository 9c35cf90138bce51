/*
 * Page of fixed-asset results with a total count and a buy total; CurrentPage starts at 1 until a
 * caller changes it.
 */
using Dallanix.Data;
using Dallanix.Logic.Interfaces;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    public class FixedAssetListResult : ISimpleListResult
    {
        public FixedAssetListResult()
        {
            CurrentPage = 1;
        }
        public IEnumerable<FixedAssetResult> List { get; set; }
        public int Total { get; set; }
        public int CurrentPage { get; set; }
        public decimal TotalBuy { get; set; }
    }
}
