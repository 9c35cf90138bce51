namespace Dallanix.Data
{
    public class SystemChartOfAccount
    {
    }
}
