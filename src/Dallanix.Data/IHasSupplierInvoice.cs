namespace Dallanix.Data
{
    public interface IHasSupplierInvoice
    {
    }
}
