namespace Dallanix.Data
{
    /// <summary>
    /// The names the transfer rules give the payment methods a transfer's MethodPayment holds.
    /// </summary>
    public enum BankTransferMethodPayment
    {
        BANK = PaymentMethod.BankAccount,
        CASH = PaymentMethod.Cash,
        PETTY_CASH = PaymentMethod.PettyCash,
        Transfer = PaymentMethod.Transfer,
        TransferPettyCash = PaymentMethod.PettyCash
    }
}
