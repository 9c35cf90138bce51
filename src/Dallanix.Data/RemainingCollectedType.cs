namespace Dallanix.Data
{
    public enum RemainingCollectedType
    {
        CarryForward,
        Discount,
        ExchangeRate,
        HandlingFee,
        Interest,
        REFUNDED,
        Refund,
        SmartWHTOnline,
        TaxWithholding,
        Unknow
    }
}
