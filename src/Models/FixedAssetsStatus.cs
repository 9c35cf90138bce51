namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Fixed asset status as the sale rules name it; SELLING is the sold status of FixedAssetStatus.
    /// </summary>
    public enum FixedAssetsStatus
    {
        SELLING = FixedAssetStatus.Sell
    }
}
