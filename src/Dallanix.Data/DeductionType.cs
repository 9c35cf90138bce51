namespace Dallanix.Data
{
    public enum DeductionType
    {
        AmountValue,
        Baht,
        DiscountPaid,
        HandlingFee,
        InterestToPay,
        NoDeduction,
        None,
        Normal,
        TaxWithholding,
        Unknown
    }
}
