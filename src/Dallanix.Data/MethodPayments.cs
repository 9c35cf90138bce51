namespace Dallanix.Data
{
    /// <summary>
    /// Payment methods as stored in a document's MethodPayment (PaymentMethod).
    /// </summary>
    public enum MethodPayments
    {
        Cash = PaymentMethod.Cash,
        // A credit note is refunded by cheque or card as ChequePaid or CreditCardPaid
        // (PayableCreditNoteService), and through another channel as OtherChannel.
        Cheque = PaymentMethod.ChequePaid,
        CreditCard = PaymentMethod.CreditCardPaid,
        OtherChannel = PaymentMethod.OtherChannel,
        Other = PaymentMethod.OtherChannel,
        PettyCash = PaymentMethod.PettyCash,
        ROCKPAY = -1
    }
}
