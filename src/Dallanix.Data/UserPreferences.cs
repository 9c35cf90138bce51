namespace Dallanix.Data
{
    public class UserPreferences
    {
    }
}
