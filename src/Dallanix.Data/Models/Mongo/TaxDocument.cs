/*
 * Extends MongoDocument with a withholding tax certificate's income, social security amount, total
 * withheld, tax detail lines and withholding items. Both lists start empty, so a new certificate
 * holds no null list until one is assigned.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// The Mongo body of a withholding tax certificate.
    /// </summary>
    [BsonIgnoreExtraElements]
    public partial class TaxDocument : MongoDocument
    {
        public string Income { get; set; }
        public List<TaxDocumentDetail> TaxDocumentDetails { get; set; } = new List<TaxDocumentDetail>();
        public decimal? SocialSecurityAmount { get; set; }
        public string textOther { get; set; }
        public decimal TotalTaxWithheld { get; set; }
        public bool useInlineDiscount { get; set; }
        public bool useInlineVat { get; set; }
        public List<WithholdingTaxItem> WithholdingTaxItems { get; set; } = new List<WithholdingTaxItem>();
    }
}
