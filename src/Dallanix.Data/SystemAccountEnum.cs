/*
 * Its only member is 159, the same number as SystemChartOfAccounts.OtherChannelIncome.
 */
namespace Dallanix.Data
{
    public enum SystemAccountEnum
    {
        รายรับอื่น = 159
    }
}
