namespace Dallanix.Data
{
    public class Company
    {
    }
}
