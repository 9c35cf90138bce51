namespace Dallanix.Data
{
    /// <summary>
    /// Payment methods as stored in a document's MethodPayment (PaymentMethod).
    /// </summary>
    public enum EnumMethodPayment
    {
        Cheque = PaymentMethod.Cheque,
        Credit = PaymentMethod.CreditCard,
        PettyCash = PaymentMethod.PettyCash,
        Transfer = PaymentMethod.Transfer
    }
}
