namespace Dallanix.Data
{
    public class UserSettingMongoDataHandler
    {
    }
}
