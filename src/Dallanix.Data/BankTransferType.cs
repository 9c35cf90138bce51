namespace Dallanix.Data
{
    public enum BankTransferType
    {
        GetImpress,
        ReturnImpress,
        TOP_UP,
        TopUp,
        Topup,
        Transfer,
        WITHDRAW
    }
}
