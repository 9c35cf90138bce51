/*
 * Bill status with one member, InvoiceReceived, whose value is 0.
 */
namespace Dallanix.Data
{
    public enum BillStatus
    {
        InvoiceReceived
    }
}
