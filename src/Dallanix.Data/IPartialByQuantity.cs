/*
 * Groups six nullable amounts named as originals: subtotal, three discount figures, total after
 * discount and grand total. Each may stay null.
 */
namespace Dallanix.Data
{
    public interface IPartialByQuantity
    {
        decimal? PartialOriginalSubTotal { get; set; }
        decimal? PartialOriginalDiscountAmount { get; set; }
        decimal? PartialOriginalDiscount { get; set; }
        decimal? PartialOriginalDiscountPercentage { get; set; }
        decimal? PartialOriginalTotalAfterDiscount { get; set; }
        decimal? PartialOriginalGrandTotal { get; set; }
    }
}
