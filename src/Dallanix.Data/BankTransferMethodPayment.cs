namespace Dallanix.Data
{
    public enum BankTransferMethodPayment
    {
        BANK,
        CASH,
        PETTY_CASH,
        Transfer,
        TransferPettyCash
    }
}
