using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Models
{
    /// <summary>
    /// A bill chosen on a partial-quotation invoice list, with the body whose lines carry the
    /// quotation attachment fields.
    /// </summary>
    public class QuotationFromBill
    {
        public string DocumentId { get; set; }
        public MongoDocument CurrentJson { get; set; }
    }
}
