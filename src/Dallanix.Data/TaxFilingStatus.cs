namespace Dallanix.Data
{
    /// <summary>
    /// Batch tax filing status as the payment rules name it; Approve is the paid status the other
    /// payment rules compare with.
    /// </summary>
    public enum TaxFilingStatus
    {
        Approve = BatchTaxFilingStatus.Paid
    }
}
