namespace Dallanix.Data
{
    public enum PaymentMethod
    {
        BankAccount,
        BankTransfer,
        Cash,
        Cheque,
        ChequePaid,
        Cod,
        Credit,
        CreditCard,
        CreditCardDebitCard,
        CreditCardPaid,
        CreditCharge,
        Credited,
        DebitNoteDeposit,
        Debt,
        DirectTransferBankTransfer,
        Nothing,
        Other,
        OtherChannel,
        Paypal,
        PettyCash,
        SmartWHT,
        VisaMaster,

        // Other spellings the files use for the same values.
        CASH = Cash,
        CHEQUE = Cheque,
        Check = Cheque,
        TRANS = BankTransfer,
        Transfer = BankTransfer,
        TransferMoney = BankTransfer,
        CARD = CreditCard,
        Card = CreditCard,
        Creditcard = CreditCard,
        OTHERCHANNELS = OtherChannel,
        PETTYCASH = PettyCash
    }
}
