namespace Dallanix.Data.Models
{
    public partial class CashInvoice : Dallanix.Data.IPayableDocument
    {
    }
}
