namespace Dallanix.Data
{
    /// <summary>
    /// Document status named without its document type; the receipt and credit note rules compare
    /// it, as a number, with the document's own status, so it takes the shared document status
    /// numbers (New is the unpaid state, WaitingForPayment).
    /// </summary>
    public enum Status
    {
        Awaiting = 1,
        New = 3,
        Paid = 40,
        Complete = Paid,
        Void = 80
    }
}
