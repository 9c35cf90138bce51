namespace Dallanix.Data
{
    /// <summary>
    /// A document that can gather several other documents in one batch.
    /// </summary>
    public interface ICumulativeDocument
    {
        bool IsBatchDocument { get; set; }
    }
}
