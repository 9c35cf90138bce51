namespace Dallanix.Data
{
    /// <summary>
    /// A document that can be put on a batch tax filing.
    /// </summary>
    public interface IBatchTaxFilingItem
    {
        long? BatchTaxFilingId { get; set; }
    }
}
