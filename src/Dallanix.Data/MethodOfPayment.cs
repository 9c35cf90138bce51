namespace Dallanix.Data
{
    /// <summary>
    /// Payment methods as stored in a document's MethodPayment (PaymentMethod).
    /// </summary>
    public enum MethodOfPayment
    {
        Cash = PaymentMethod.Cash,
        Cheque = PaymentMethod.Cheque,
        Transfer = PaymentMethod.Transfer
    }
}
