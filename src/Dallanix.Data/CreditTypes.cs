namespace Dallanix.Data
{
    public enum CreditTypes
    {
        Credit,
        BankTransfer,
        BankTransferSME,
        Cash,
        CashOrBankingService,
        ChequeDue,
        ChequeIsNotDue,
        CreditCard,
        CreditOver60Days,
        Days,
        DebitCard,
        Installment,
        NotCredit,

        // Other spellings the files use for the same values.
        cash = Cash,
        credit = Credit
    }
}
