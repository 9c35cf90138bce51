namespace Dallanix.Data
{
    public partial class ExpenseList : IPayableDocument
    {
    }
}
