namespace Dallanix.Data
{
    public class CompanyUser
    {
    }
}
