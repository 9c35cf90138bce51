namespace Dallanix.Data
{
    public partial class CompanyTag
    {
    }
}
