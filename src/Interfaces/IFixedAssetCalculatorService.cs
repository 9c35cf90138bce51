/*
 * Declares decimal calculations from a FixedAsset: residual value, depreciable amount, annual
 * depreciation percent and amount, total depreciation and tax amount. Only the residual value also
 * takes a CreateUpdateMode.
 */
using Dallanix.Data;
using Dallanix.Data.Models;

namespace Dallanix.Logic.Interfaces
{
    public interface IFixedAssetCalculatorService
    {
        decimal CalculateResidualValue(FixedAsset fixedAssetModel, CreateUpdateMode mode);

        decimal CalculateDepreciableAmount(FixedAsset fixedAssetModel);

        decimal CalculateAnnualDepreciationPercent(FixedAsset fixedAssetModel);

        decimal CalculateAnnualDepreciationAmount(FixedAsset fixedAssetModel);

        decimal CalculateTotalDepreciationAmount(FixedAsset fixedAssetModel);

        decimal calculateTaxAmount(FixedAsset fixedAssetModel);
    }
}
