namespace Dallanix.Data
{
    public class CompanyPreferences
    {
    }
}
