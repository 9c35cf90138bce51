namespace Dallanix.Data
{
    public class CompanySubscription
    {
    }
}
