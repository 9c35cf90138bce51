/*
 * Exposes one nullable supplier invoice status, which may be left unset as null.
 */
namespace Dallanix.Data
{
    public interface IHasSupplierInvoice
    {
        SupplierInvoiceStatus? SupplierInvoiceStatus { get; set; }
    }
}
