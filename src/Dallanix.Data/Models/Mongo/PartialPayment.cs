using System;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// A payment collected on part of a document (SQL entity, saved through IDataHandler).
    /// </summary>
    public partial class PartialPayment
    {
        public long Id { get; set; }
        public long DocumentId { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public decimal Amount { get; set; }
        public PaymentMethod Method { get; set; }
        public string Remarks { get; set; }
        public bool IsDelete { get; set; }
        public long CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
    }
}
