namespace Dallanix.Data
{
    public partial class DebitNote : IDocument
    {
    }
}
