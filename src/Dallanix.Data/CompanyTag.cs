namespace Dallanix.Data
{
    public class CompanyTag
    {
    }
}
