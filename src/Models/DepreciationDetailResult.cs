/*
 * Adds a fixed-asset update type to the data-layer depreciation detail.
 */
using Dallanix.Data;
using Dallanix.Data.Models;

namespace Dallanix.Logic.Models
{
    public class DepreciationDetailResult : DepreciationDetail
    {
        public FixedAssetUpdateType FixedAssetUpdateType { get; set; }
    }
}
