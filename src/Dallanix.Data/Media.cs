namespace Dallanix.Data
{
    public class Media
    {
    }
}
