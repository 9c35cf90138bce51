/*
 * Numbered 0 (Draft) to 4 (Deleted); WithholdingTax.StatusInt returns these numbers.
 */
namespace Dallanix.Data
{
    public enum WithholdingTaxStatus
    {
        Draft,
        Pending,
        Complete,
        Invoiced,
        Deleted
    }
}
