/*
 * Lists the kinds of banking channel, each with a fixed integer value.
 */
namespace Dallanix.Logic.Models.BankingChannel
{
    public enum BankingChannelType
    {
        /// <summary>
        /// An unassigned value of this enum defaults to Empty, since it is zero.
        /// </summary>
        Empty = 0

        , BankAccount = 1
        , PettyCash = 3
        , Cheque = 5
        , CreditCard = 7
        , OtherChannel = 9
        , OtherBank = 11
    }

}
