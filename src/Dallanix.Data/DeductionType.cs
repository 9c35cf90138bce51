/*
 * Deduction kinds; None is 0, the value that an unset DeductionType holds.
 */
namespace Dallanix.Data
{
    public enum DeductionType
    {
        None,
        AmountValue,
        Baht,
        DiscountPaid,
        HandlingFee,
        InterestToPay,
        NoDeduction,
        Normal,
        TaxWithholding,
        Unknown
    }
}
