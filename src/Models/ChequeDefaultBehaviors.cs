namespace Dallanix.Logic.Models
{
    /// <summary>
    /// How cheques of a company are handled when nothing else is set.
    /// </summary>
    public class ChequeDefaultBehaviors
    {
        public long CompanyId { get; set; }

        public static ChequeDefaultBehaviors Default(long companyId)
        {
            return new ChequeDefaultBehaviors { CompanyId = companyId };
        }
    }
}
