namespace Dallanix.Data
{
    /// <summary>
    /// Payment methods as stored in a document's MethodPayment (PaymentMethod).
    /// </summary>
    public enum MethodPayment
    {
        Cash = PaymentMethod.Cash,
        Cheque = PaymentMethod.Cheque,
        CreditCard = PaymentMethod.CreditCard,
        OtherChannel = PaymentMethod.OtherChannel,
        OtherChanel = PaymentMethod.OtherChannel,
        Transfer = PaymentMethod.Transfer
    }
}
