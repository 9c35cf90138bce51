namespace Dallanix.Data
{
    public partial class WithholdingTax : IDocument
    {
    }
}
