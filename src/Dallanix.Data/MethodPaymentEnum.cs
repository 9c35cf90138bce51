namespace Dallanix.Data
{
    /// <summary>
    /// Payment methods as stored in a document's MethodPayment (PaymentMethod).
    /// </summary>
    public enum MethodPaymentEnum
    {
        CREDIT_CARD = PaymentMethod.CreditCard,
        OTHERCHANNEL = PaymentMethod.OtherChannel,
        OTHER_CHANNEL = PaymentMethod.OtherChannel
    }
}
