/*
 * Defines the kinds of banking channel, with several alias names at the end that reuse existing
 * values.
 */
namespace Dallanix.Logic.Models
{
    public enum BankingChannelType
    {
        Empty = 0,

        BankAccount = 1,

        PettyCash = 3,

        Cheque = 5,

        CreditCard = 7,

        OtherChannel = 9,

        OtherBank = 11,

        Cash = 13,

        Branch = 15,

        /// <summary>
        /// Aliases share their target's value, so parsing either name gives the same value.
        /// </summary>
        Bank = BankAccount,

        OtherChannels = OtherChannel,

        Other = OtherChannel
    }
}
