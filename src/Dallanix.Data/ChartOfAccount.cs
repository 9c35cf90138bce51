namespace Dallanix.Data
{
    public class ChartOfAccount
    {
    }
}
