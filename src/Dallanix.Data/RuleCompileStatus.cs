namespace Dallanix.Data
{
    public enum RuleCompileStatus
    {
        None,
        Available,
        COMPILED,
        CompileFailed,
        CompileSucessful,
        Compiled,
        Compiling,
        CompleteFix,
        Draft,
        ERROR,
        Error,
        Failed,
        Fix,
        Fixed,
        IN_PROGRESS,
        InProccess,
        InProgress,
        Intialized,
        Mismatch,
        NOCONTACT_TYPE,
        OK,
        Paid,
        Pending,
        Processing,
        ReRunningAndPosting,
        Ready,
        Regenerate,
        Regenerating,
        Rerun,
        Running,
        SUCESS_NO_RULES,
        SetCompleted,
        Start,
        Starting,
        Success,
        Successful,
        UN_COMPILE,
        UPDATE_TO_MONGO_LOCKED,
        UPDATE_TO_MONGO_UNLOCKED,
        UnReported,
        Updated,
        มีค้างชำระ,

        // Another spelling of the same value: a document whose rules have run (UpgradeDocumentService
        // compiles a converted document only when its own save has not).
        Completed = COMPILED
    }
}
