namespace Dallanix.Data
{
    public enum PaymentMethod
    {
        BankAccount,
        // Cash is 1: the credit note's cash refund rule (CreditNotePaidCashRules) tests MethodPayment 1.
        Cash,
        BankTransfer,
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
        TRANS = BankTransfer,
        Check = Cheque,
        Transfer = BankTransfer,
        TransferMoney = BankTransfer,
        CARD = CreditCard,
        Card = CreditCard,
        Creditcard = CreditCard,
        OTHERCHANNELS = OtherChannel,
        PETTYCASH = PettyCash
    }
}
