/*
 * Declares handling of a FixedAssetResult and an asset category update by asset id.
 * CreateQueueAsync returns void, not a Task, so callers cannot await it.
 */
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Interfaces
{
    public interface IFixedAssetHandleExpenseService
    {
        void HandleAfterUpdateAsset(FixedAssetResult fixedAssetResult);

        void UpdateAssetCategory(long assetId, FixedAssetResult fixedAssetResult);

        void CreateQueueAsync();
    }
}
