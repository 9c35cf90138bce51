namespace Dallanix.Data
{
    /// <summary>
    /// Payment methods as stored in a purchase's MethodPayment (PaymentMethod): PayablePurchaseService takes
    /// the paid-cheque, paid-card and other-channel methods.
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
