using MongoDB.Bson.Serialization.Attributes;

namespace Dallanix.Data
{
    /// <summary>
    /// Links a system code (see ChartOfAccountId) to the company's own account, and for some codes
    /// to a second account used on the credit side.
    /// </summary>
    public partial class SystemChartOfAccount
    {
        public long CompanyId { get; set; }
        public int SystemCode { get; set; }
        public long ChartOfAccountId { get; set; }
        public long? ChartOfAccountIdCredit { get; set; }

        [BsonIgnore]
        public virtual ChartOfAccount ChartOfAccount { get; set; }
    }
}
