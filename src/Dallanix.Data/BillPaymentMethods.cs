namespace Dallanix.Data
{
    /// <summary>
    /// Payment methods as stored in a document's MethodPayment (PaymentMethod).
    /// </summary>
    public enum BillPaymentMethods
    {
        Cash = PaymentMethod.Cash,
        Cheque = PaymentMethod.Cheque,
        CreditCard = PaymentMethod.CreditCard,
        PettyCash = PaymentMethod.PettyCash,
        Transfer = PaymentMethod.Transfer
    }
}
