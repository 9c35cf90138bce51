namespace Dallanix.Data
{
    public partial class Receipt : IPayableDocument
    {
    }
}
