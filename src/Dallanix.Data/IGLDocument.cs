namespace Dallanix.Data
{
    /// <summary>
    /// A document whose accounting rules are compiled into the general ledger.
    /// </summary>
    public interface IGLDocument : IDocument
    {
        RuleCompileStatus RuleCompileStatus { get; set; }
    }
}
