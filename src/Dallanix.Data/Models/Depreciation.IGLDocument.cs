namespace Dallanix.Data.Models
{
    /// <summary>
    /// A depreciation run is posted to the ledger by its rules compiler; its compile status is the
    /// run's own RuleCompileStatus column.
    /// </summary>
    public partial class Depreciation : IGLDocument
    {
    }
}
