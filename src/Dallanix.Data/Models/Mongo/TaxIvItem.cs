using System;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// A tax line of a billed invoice that a receipt can pay.
    /// </summary>
    public class TaxIvItem
    {
        public string Id { get; set; }
        public decimal tax { get; set; }
        public long documentId { get; set; }
        public DateTime date { get; set; }
        public string no { get; set; }
        public decimal remainAmount { get; set; }
        public decimal overPaidAmount { get; set; }
        public decimal currentrRemainAmount { get; set; }
        public decimal baseRemainAmount { get; set; }
    }
}
