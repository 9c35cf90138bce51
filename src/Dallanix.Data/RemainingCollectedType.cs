/*
 * Members are numbered in declaration order, from 0 (Unknow) to 9 (TaxWithholding).
 */
namespace Dallanix.Data
{
    public enum RemainingCollectedType
    {
        Unknow,
        CarryForward,
        Discount,
        ExchangeRate,
        HandlingFee,
        Interest,
        REFUNDED,
        Refund,
        SmartWHTOnline,
        TaxWithholding
    }
}
