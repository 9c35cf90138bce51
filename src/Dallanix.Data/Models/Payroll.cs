namespace Dallanix.Data.Models
{
    public class Payroll
    {
    }
}
