using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// What one user has done: tutorials seen, premium upgrade by referral, payment slips sent.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class UserLog
    {
        public ObjectId Id { get; set; }
        public long UserId { get; set; }
        public List<TutorialItem> Tutorials { get; set; }
        public DateTime? PremiumReferralConversionOn { get; set; }
        public List<string> PaymentAttachments { get; set; }
    }
}
