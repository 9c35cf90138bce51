/*
 * Bank menu groups with explicit, non-contiguous values; a new member needs its own explicit
 * number.
 */
namespace Dallanix.Logic.Models.BankMenu
{
	public enum BankMenuGrouping
	{
		BankAccount = 1,
		PaymentIn = 3,
		PaymentOut = 5,
		Others = 9
	}
}
