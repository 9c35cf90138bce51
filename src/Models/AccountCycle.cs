/*
 * Account cycle carried by cheque payment and transaction views; no values.
 */
namespace Dallanix.Logic.Models
{
    public enum AccountCycle
    {
    }
}
