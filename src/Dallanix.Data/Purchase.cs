namespace Dallanix.Data
{
    public partial class Purchase : IPayableDocument
    {
    }
}
