namespace Dallanix.Data
{
    public class SaleCashReportView
    {
    }
}
