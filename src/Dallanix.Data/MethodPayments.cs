namespace Dallanix.Data
{
    /// <summary>
    /// Payment methods as stored in a document's MethodPayment (PaymentMethod).
    /// </summary>
    public enum MethodPayments
    {
        Cash = PaymentMethod.Cash,
        Cheque = PaymentMethod.Cheque,
        CreditCard = PaymentMethod.CreditCard,
        Other = PaymentMethod.Other,
        OtherChannel = PaymentMethod.OtherChannel,
        PettyCash = PaymentMethod.PettyCash,
        ROCKPAY = -1
    }
}
