namespace Dallanix.Data
{
    public partial class Quotation : IDocument
    {
    }
}
