namespace Dallanix.Data
{
    public enum BatchTaxFilingStatus
    {
        Completed,
        Filed,
        Filing,
        Paid,
        Submitted,
        Unpaid
    }
}
