/*
 * Cheque payment status with one member, Approved, whose value is 0.
 */
namespace Dallanix.Data
{
    public enum ChequePaymentStatus
    {
        Approved
    }
}
