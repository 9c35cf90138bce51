namespace Dallanix.Data
{
    public enum CreditTypes
    {
        BankTransfer,
        BankTransferSME,
        Cash,
        CashOrBankingService,
        ChequeDue,
        ChequeIsNotDue,
        Credit,
        CreditCard,
        CreditOver60Days,
        Days,
        DebitCard,
        Installment,
        NotCredit,
        cash,
        credit
    }
}
