/*
 * Names the reasons a credit note is issued, numbered from zero in the order written.
 */
namespace Dallanix.Data
{
    public enum IssueReasonCreditNote
    {
        Adjust,
        CompleteInvalidCodeReplace,
        PreCompleteInvalidCodeReplace,
        RecalculationN384,
        ReduceAmountN381,
        TaxationResult
    }
}
