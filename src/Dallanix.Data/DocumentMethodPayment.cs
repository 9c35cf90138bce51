namespace Dallanix.Data
{
    /// <summary>
    /// Payment methods as stored in a document's MethodPayment (PaymentMethod): the purchase-side
    /// methods a purchase is paid by (cheque, credit card and other channel as ChequePaid,
    /// CreditCardPaid and OtherChannel).
    /// </summary>
    public enum DocumentMethodPayment
    {
        Cash = PaymentMethod.Cash,
        Cheque = PaymentMethod.ChequePaid,
        CreditCard = PaymentMethod.CreditCardPaid,
        Other = PaymentMethod.OtherChannel,
        PetyNCash = PaymentMethod.PettyCash
    }
}
