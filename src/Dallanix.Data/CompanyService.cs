namespace Dallanix.Data
{
    public class CompanyService
    {
    }
}
