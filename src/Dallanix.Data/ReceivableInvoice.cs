namespace Dallanix.Data
{
    public partial class ReceivableInvoice : IDocument
    {
    }
}
