namespace Dallanix.Data
{
    public class CompanyProduct
    {
    }
}
