namespace Dallanix.CurrentProfile
{
    /// <summary>
    /// The profile's company store. The current profile reads the company from the database on every
    /// request and keeps no copy between requests, so dropping a company's cached copy has nothing to do.
    /// </summary>
    public class CompanyService
    {
        public void DeleteCompany(long companyId)
        {
        }
    }
}
