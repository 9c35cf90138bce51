namespace Dallanix.Data
{
    public partial class BillingNote : IDocument
    {
    }
}
