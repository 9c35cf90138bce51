namespace Dallanix.Data
{
    public class CompanyContacts
    {
    }
}
