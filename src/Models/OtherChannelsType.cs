/*
 * Kinds of other channels: a deposit and a withholding tax.
 */
namespace Dallanix.Logic.Models
{
    public enum OtherChannelsType
    {
        Deposit,
        WithHoldingTax
    }
}
