using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data
{
    /// <summary>
    /// A company found at the Revenue Department VAT service, cached per user and keyword.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class MongoRdCompany
    {
        public ObjectId Id { get; set; }
        public string CompanyTaxId { get; set; }
        public string CompanyName { get; set; }
        public string Branch { get; set; }
        public string CompanyAddress { get; set; }
        public string PostCode { get; set; }
        public string StartDate { get; set; }
        public string Keyword { get; set; }
        public DateTime SearchDate { get; set; }
        public long UserId { get; set; }
    }
}
