namespace Dallanix.Data
{
    /// <summary>
    /// Finished is 0 and the default. Cancelled is 1.
    /// </summary>
    public enum InvoiceReceiptStatus
    {
        Finished,
        Cancelled
    }
}
