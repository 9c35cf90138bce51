/*
 * Lists invoicing states; Void, its only member, has value zero.
 */
namespace Dallanix.Data
{
    public enum InvoicingStatus
    {
        Void
    }
}
