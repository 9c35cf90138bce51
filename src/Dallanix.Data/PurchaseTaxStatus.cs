/*
 * Purchase tax states, numbered by order: Created 0, Voided 1, Canceled 2.
 */
namespace Dallanix.Data
{
    public enum PurchaseTaxStatus
    {
        Created,
        Voided,
        Canceled
    }
}
