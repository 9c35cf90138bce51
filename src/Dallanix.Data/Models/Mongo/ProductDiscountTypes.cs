/*
 * Tells whether a discount is an amount or a percentage.
 */
namespace Dallanix.Data.Models.Mongo
{
    public enum ProductDiscountTypes
    {
        Amount,
        Percent,
        Percentage
    }
}
