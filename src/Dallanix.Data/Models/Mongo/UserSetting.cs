using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// The settings of one user in one company.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class UserSetting
    {
        public ObjectId Id { get; set; }
        public long CompanyId { get; set; }
        public long UserId { get; set; }
        public List<BankMenuSorting> BankMenuSorting { get; set; }
    }
}
