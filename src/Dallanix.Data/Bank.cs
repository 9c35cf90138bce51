namespace Dallanix.Data
{
    public class Bank
    {
    }
}
