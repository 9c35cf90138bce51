namespace Dallanix.Data
{
    public class FiscalYear
    {
    }
}
