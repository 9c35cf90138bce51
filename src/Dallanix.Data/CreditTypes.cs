namespace Dallanix.Data
{
    public enum CreditTypes
    {
        Credit,
        BankTransfer,
        BankTransferSME,
        ChequeDue,
        ChequeIsNotDue,
        CreditCard,
        CreditOver60Days,
        DebitCard,
        Installment,
        NotCredit,
        Cash,

        // Other spellings the files use for the same values.
        cash = Cash,
        credit = Credit,
        // A sale paid in cash or through a banking service is not on credit (the invoice action sheet
        // offers it ReceivePayment, the posting rules book it as NotCredit); a sale on credit days is on credit.
        CashOrBankingService = NotCredit,
        Days = Credit
    }
}
