namespace Dallanix.Data
{
    /// <summary>
    /// Payment methods as stored in a document's MethodPayment (PaymentMethod).
    /// </summary>
    public enum ReceiptMethodPayments
    {
        ByCheque = PaymentMethod.Cheque
    }
}
