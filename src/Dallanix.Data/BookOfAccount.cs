namespace Dallanix.Data
{
    public class BookOfAccount
    {
    }
}
