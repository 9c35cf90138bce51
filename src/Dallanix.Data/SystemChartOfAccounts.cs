/*
 * Fixed system account numbers; OtherChannelIncome has the same value as SystemAccountEnum's
 * single member.
 */
namespace Dallanix.Data
{
    public enum SystemChartOfAccounts
    {
        OutputVAT = 104,
        FeeOnOtherChannel = 114,
        OutputVATC = 119,
        OtherChannelIncome = 159
    }
}
