/*
 * Payment channel kinds: BankTransfer and three values with a Bur prefix.
 */
namespace Dallanix.Logic.Models
{
    public enum PaymentChannelsType
    {
        BankTransfer,
        BurCMR,
        BurRN,
        BurTP
    }
}
