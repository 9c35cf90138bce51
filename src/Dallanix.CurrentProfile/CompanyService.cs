namespace Dallanix.CurrentProfile
{
    public class CompanyService
    {
        public void DeleteCompany(long companyId)
        {
        }
    }
}
