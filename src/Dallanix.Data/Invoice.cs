namespace Dallanix.Data
{
    public partial class Invoice : IPayableDocument
    {
    }
}
