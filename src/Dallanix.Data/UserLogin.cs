namespace Dallanix.Data
{
    public class UserLogin
    {
    }
}
