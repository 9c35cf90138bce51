/*
 * Names four chart-of-account numbers: 109, 110, 130 and 149.
 */
namespace Dallanix.Data
{
    public enum ChartOfAccountEnum
    {
        Check = 109,
        SuspenseCheck = 110,
        CashOnHand = 130,
        DebtorsUnknown = 149
    }
}
