namespace Dallanix.Data
{
    public class CompanyProductCategory
    {
    }
}
