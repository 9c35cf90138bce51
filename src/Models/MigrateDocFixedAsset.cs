namespace Dallanix.Logic.Models
{
    /// <summary>
    /// Payload of the fixed-asset migration function: the company, the user who asked, and the
    /// last expense id at the time of asking.
    /// </summary>
    public class MigrateDocFixedAsset
    {
        public MigrateDocFixedAsset(long companyId, long userId, long lastExpenseId)
        {
            CompanyId = companyId;
            UserId = userId;
            LastExpenseId = lastExpenseId;
        }

        public long CompanyId { get; set; }

        public long UserId { get; set; }

        public long LastExpenseId { get; set; }
    }
}
