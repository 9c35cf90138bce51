namespace Dallanix.Data
{
    /// <summary>
    /// Document status named without its document type; the receipt and credit note rules compare
    /// it, as a number, with the document's own status.
    /// </summary>
    public enum Status
    {
        New,
        Awaiting,
        Complete,
        Paid,
        Void
    }
}
