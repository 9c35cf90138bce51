namespace Dallanix.Data
{
    public class CompanyProductUnit
    {
    }
}
