namespace Dallanix.Data
{
    public class SortBookOfAccount
    {
    }
}
