namespace Dallanix.Data
{
    public class SupplierInvoice
    {
    }
}
