namespace Dallanix.Data
{
    public class BookOfAccountIndex
    {
    }
}
