namespace Dallanix.Data.Models
{
    public class CompanyMigrations
    {
    }
}
