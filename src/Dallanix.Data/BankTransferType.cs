namespace Dallanix.Data
{
    public enum BankTransferType
    {
        GetImpress,
        ReturnImpress,
        WITHDRAW,

        // Other names the files use for the same values: a top-up gets impress into a petty cash
        // (its balance rises), a transfer returns it (the petty cash it leaves falls).
        TOP_UP = GetImpress,
        TopUp = GetImpress,
        Topup = GetImpress,
        Transfer = ReturnImpress
    }
}
