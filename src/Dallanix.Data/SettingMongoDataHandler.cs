namespace Dallanix.Data
{
    public class SettingMongoDataHandler
    {
    }
}
