namespace Dallanix.Data
{
    /// <summary>
    /// Finished is the only value, so it is also the default, 0.
    /// </summary>
    public enum InvoiceDepositReceiptStatus
    {
        Finished
    }
}
