namespace Dallanix.Data
{
    public interface IExpenseSupplierInvoiceResetNoRefundRule
    {
    }
}
