/*
 * Kinds of fixed asset update: add, edit, delete, cancel, destroy.
 */
namespace Dallanix.Data
{
    public enum FixedAssetUpdateType
    {
        Add,
        CancelAsset,
        Delete,
        Destroy,
        Edit
    }
}
