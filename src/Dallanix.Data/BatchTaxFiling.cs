namespace Dallanix.Data
{
    public partial class BatchTaxFiling : IDocument
    {
    }
}
