namespace Dallanix.Data
{
    public interface IPurchaseSupplierInvoiceResetNoRefundRule
    {
    }
}
