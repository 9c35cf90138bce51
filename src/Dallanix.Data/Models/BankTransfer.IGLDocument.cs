namespace Dallanix.Data.Models
{
    /// <summary>
    /// A bank transfer is posted to the ledger by its rules compiler, which reads and sets the
    /// compile status of the document it posts. The table keeps no column for it.
    /// </summary>
    public partial class BankTransfer : IGLDocument
    {
        private RuleCompileStatus _ruleCompileStatus;

        RuleCompileStatus IGLDocument.RuleCompileStatus
        {
            get { return _ruleCompileStatus; }
            set { _ruleCompileStatus = value; }
        }
    }
}
