namespace Dallanix.Data
{
    public class CompanyGlobalSetting
    {
    }
}
