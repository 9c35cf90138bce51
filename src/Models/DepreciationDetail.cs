/*
 * Extends the fixed asset record with a depreciation amount, brought-forward depreciation and tax
 * totals, an asset image media result and an update type.
 */
using Dallanix.Data;
using Dallanix.Data.Models;

namespace Dallanix.Logic.Models
{
    public   class DepreciationDetail: FixedAsset
    {
        public decimal DepreciationAmount { get; set; }
        public decimal TotalDepreciationAmountBroughtForward { get; set; }
        public decimal TaxAmountBroughtForward { get; set; }
        public Media AssetImageResult { get; set; }
        public FixedAssetUpdateType FixedAssetUpdateType { get; set; }
    }
}
