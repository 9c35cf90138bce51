namespace Dallanix.Data.Models
{
    /// <summary>
    /// A fixed asset is posted to the ledger by its rules compiler, which reads and sets the compile
    /// status of the asset it posts. The table keeps no column for it.
    /// </summary>
    public partial class FixedAsset : IGLDocument
    {
        private RuleCompileStatus _ruleCompileStatus;

        RuleCompileStatus IGLDocument.RuleCompileStatus
        {
            get { return _ruleCompileStatus; }
            set { _ruleCompileStatus = value; }
        }
    }
}
