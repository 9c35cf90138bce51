/*
 * Computes fixed-asset depreciation figures from a FixedAsset, each method reading the model's
 * fields and returning a decimal without writing back. Several methods read fields that others
 * compute (DepreciableAmount, AnnualDepreciationPercent, TotalDepreciationAmount), so callers must
 * store earlier results on the model first. Missing nullable values default to 0, except
 * ResidualValue, which defaults to 1.
 */
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;

namespace Dallanix.Logic.Services
{
    public class AssetCalculatorService
    {
        public decimal CalculateResidualValue(FixedAsset fixedAssetModel, CreateUpdateMode mode)
        {
            // Quantity below 1 is clamped to 1; for example, Quantity 0 gives 1 and Quantity 3
            // gives 3.
            decimal tempResidualValue = fixedAssetModel.Quantity < 1 ? 1 : (decimal)fixedAssetModel.Quantity;
            decimal AssetDefaultResidualValue = fixedAssetModel.ResidualValue.GetValueOrDefault(1);

            if (mode == CreateUpdateMode.Create)
            {
                return tempResidualValue;
            }

            // Only in this mode does a stored residual value that differs from the quantity-based
            // one win; for example, stored 5 with Quantity 2 returns 5.
            if (mode == CreateUpdateMode.UpdateWithoutStartDeprecate && AssetDefaultResidualValue != tempResidualValue)
            {
                return AssetDefaultResidualValue;
            }

            return tempResidualValue;
        }

        public decimal CalculateDepreciableAmount(FixedAsset fixedAssetModel)
        {
            decimal ResidualValue = fixedAssetModel.ResidualValue.GetValueOrDefault(1);
            decimal AssetPurchasePrice = fixedAssetModel.AssetPurchasePrice;
            decimal AccumulatedDepreciationAmount = fixedAssetModel.AccumulatedDepreciationAmount.GetValueOrDefault(0);

            // Example: price 1000, residual 1 and accumulated 200 give 799; the result is not
            // rounded and can go negative.
            return AssetPurchasePrice - ResidualValue - AccumulatedDepreciationAmount;
        }

        public decimal CalculateAnnualDepreciationPercent(FixedAsset fixedAssetModel)
        {
            decimal TaxLife = fixedAssetModel.TaxLife.GetValueOrDefault(0);
            // A missing or zero tax life returns 0 instead of dividing by zero.
            if (TaxLife == 0)
                return 0;

            return (100 / TaxLife).ToRounding(2);
        }

        public decimal CalculateAnnualDepreciationAmount(FixedAsset fixedAssetModel)
        {
            decimal DepreciableAmount = fixedAssetModel.DepreciableAmount.GetValueOrDefault(0);
            decimal AnnualDepreciationPercent = fixedAssetModel.AnnualDepreciationPercent.GetValueOrDefault(0);

            // The amount is divided by 100 and rounded before the percent is applied; for example,
            // 799 becomes 7.99, times 20 gives 159.80.
            return ((DepreciableAmount / 100).ToRounding(2) * AnnualDepreciationPercent).ToRounding(2);
        }

        public decimal CalculateTotalDepreciationAmount(FixedAsset fixedAssetModel)
        {
            decimal AccumulatedDepreciationBroughtForward = fixedAssetModel.AccumulatedDepreciationBroughtForward.GetValueOrDefault(0);
            decimal AccumulatedDepreciationAmount = fixedAssetModel.AccumulatedDepreciationAmount.GetValueOrDefault(0);

            return (AccumulatedDepreciationBroughtForward + AccumulatedDepreciationAmount).ToRounding(2);
        }

        public decimal calculateTaxAmount(FixedAsset fixedAssetModel)
        {
            decimal AssetPurchasePrice = fixedAssetModel.AssetPurchasePrice;
            decimal TotalDepreciationAmount = fixedAssetModel.TotalDepreciationAmount.GetValueOrDefault(0);

            // A non-depreciable asset ignores any stored depreciation and keeps its full purchase
            // price.
            if (!fixedAssetModel.DepreciableAsset)
                TotalDepreciationAmount = 0;

            return (AssetPurchasePrice - TotalDepreciationAmount).ToRounding(2);
        }
    }
}
