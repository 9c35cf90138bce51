using Dallanix.Data;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// A cheque payment together with the link that pays a cheque with it and the amount paid
    /// through that link.
    /// </summary>
    public class ChequePaidRelationWith
    {
        public long? ChequePaymentId { get; set; }
        public ChequePayment ChequePayment { get; set; }
        public DocumentReference ChequePaidRelation { get; set; }
        public decimal Amount { get; set; }
    }
}
