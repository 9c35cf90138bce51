namespace Dallanix.Data
{
    public enum WithholdingTaxStatus
    {
        Complete,
        Deleted,
        Draft,
        Invoiced,
        Pending
    }
}
