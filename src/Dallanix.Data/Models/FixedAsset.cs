namespace Dallanix.Data.Models
{
    public partial class FixedAsset : Dallanix.Data.IDocument
    {
    }
}
