/*
 * Names the reasons a debit note is issued, numbered from zero in order.
 */
namespace Dallanix.Data
{
    public enum IssueReasonDebitNote
    {
        Adjust,
        CompleteInvalidCodeReplace,
        PreCompleteInvalidCodeReplace,
        TaxationResult
    }
}
