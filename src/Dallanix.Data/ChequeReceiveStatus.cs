/*
 * Cheque receive status with one member, Paid, whose value is 0.
 */
namespace Dallanix.Data
{
    public enum ChequeReceiveStatus
    {
        Paid
    }
}
