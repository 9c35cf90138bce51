namespace Dallanix.Data
{
    public class PayrollDetail
    {
    }
}
