namespace Dallanix.Data
{
    /// <summary>
    /// Payment methods as stored in a document's MethodPayment (PaymentMethod).
    /// </summary>
    public enum DocumentMethodPayment
    {
        Cash = PaymentMethod.Cash,
        Cheque = PaymentMethod.Cheque,
        CreditCard = PaymentMethod.CreditCard,
        Other = PaymentMethod.Other,
        PetyNCash = PaymentMethod.PettyCash
    }
}
