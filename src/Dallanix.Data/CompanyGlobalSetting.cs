using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data
{
    /// <summary>
    /// The document settings of one company (settings collection of the document database).
    /// </summary>
    [BsonIgnoreExtraElements]
    public class CompanyGlobalSetting
    {
        public ObjectId Id { get; set; }
        public long CompanyId { get; set; }
        public string Remarks { get; set; }
        public bool UseInlineVat { get; set; }
        public bool UseInlineDiscount { get; set; }
        public bool? InclusiveVatDocument { get; set; }
        public bool? UseVatExclusive { get; set; }
        public PaymentInfoSetting PaymentInfoSettings { get; set; }
    }
}
