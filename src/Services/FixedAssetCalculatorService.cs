/*
 * Computes a fixed asset's residual value, depreciable amount, yearly percentage and yearly
 * amount, total depreciation and remaining tax amount from the fields of the asset model. The
 * later methods read model fields, such as DepreciableAmount and AnnualDepreciationPercent, that
 * the earlier methods' results can fill.
 */
using Dallanix.Data.Models;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Interfaces;

namespace Dallanix.Logic.Services
{
    public class FixedAssetCalculatorService : IFixedAssetCalculatorService
    {
        public decimal CalculateResidualValue(FixedAsset fixedAssetModel, CreateUpdateMode mode)
        {
            // The default residual value is the quantity, with a floor of 1; for example, a
            // quantity of 0 gives 1.
            var calculatedResidualValue = fixedAssetModel.Quantity < 1 ? 1 : fixedAssetModel.Quantity;
            var inputResidualValue = fixedAssetModel.ResidualValue;

            if (mode == CreateUpdateMode.Create)
            {
                return calculatedResidualValue;
            }

            // On update, a value that differs from the default is kept as entered, so quantity 3
            // with an entered 0 returns 0. Any other mode returns the default.
            if (mode == CreateUpdateMode.Update && inputResidualValue != calculatedResidualValue)
            {
                return inputResidualValue;
            }

            return calculatedResidualValue;
        }

        public decimal CalculateDepreciableAmount(FixedAsset fixedAssetModel)
        {
            decimal residualValue = fixedAssetModel.ResidualValue;

            return fixedAssetModel.AssetPurchasePrice - residualValue;
        }

        public decimal CalculateAnnualDepreciationPercent(FixedAsset fixedAssetModel)
        {
            decimal taxLife = fixedAssetModel.TaxLife;

            if (taxLife == 0)
            {
                return 0;
            }
            else
            {
                // For example, a tax life of 3 gives 33.33, while zero returns 0 instead of
                // dividing.
                return (100 / taxLife).ToRounding(2);
            }
        }

        public decimal CalculateAnnualDepreciationAmount(FixedAsset fixedAssetModel)
        {
            decimal depreciableAmount = fixedAssetModel.DepreciableAmount;
            decimal percent = fixedAssetModel.AnnualDepreciationPercent;

            // Uses the same two-step rounding as the yearly amount in
            // DepreciationCalculatorService; for example, 10000 at 33.33 percent gives 100 × 33.33
            // = 3333.00.
            return ((depreciableAmount / 100).ToRounding(2) * percent).ToRounding(2);
        }

        public decimal CalculateTotalDepreciationAmount(FixedAsset fixedAssetModel)
        {
            decimal accumulatedDepreciationBroughtForward = fixedAssetModel.AccumulatedDepreciationBroughtForward;
            decimal accumulatedDepreciationAmount = fixedAssetModel.AccumulatedDepreciationAmount;

            return (accumulatedDepreciationBroughtForward + accumulatedDepreciationAmount).ToRounding(2);
        }

        public decimal calculateTaxAmount(FixedAsset fixedAssetModel)
        {
            decimal assetPurchasePrice = fixedAssetModel.AssetPurchasePrice;
            decimal totalDepreciationAmount = fixedAssetModel.TotalDepreciationAmount;

            // Non-depreciable assets keep their full purchase price as the tax amount.
            if (!fixedAssetModel.DepreciableAsset)
            {
                totalDepreciationAmount = 0;
            }

            return (assetPurchasePrice - totalDepreciationAmount).ToRounding(2);
        }
    }
}
