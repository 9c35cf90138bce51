namespace Dallanix.Data
{
    public class User
    {
    }
}
