namespace Dallanix.Data
{
    public partial class CreditNote : IPayableDocument
    {
    }
}
