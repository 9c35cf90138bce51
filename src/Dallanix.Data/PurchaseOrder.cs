namespace Dallanix.Data
{
    public partial class PurchaseOrder : IDocument
    {
    }
}
