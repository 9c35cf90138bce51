/*
 * Chart time ranges, from thirty days to this year.
 */
namespace Dallanix.Data
{
    public enum FilterChart
    {
        NinetyDay,
        OneHundredEightyDay,
        SixtyDay,
        ThirtyDay,
        ThisYear,
        ThreeHundredSixtyFiveDay
    }
}
