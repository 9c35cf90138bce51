namespace Dallanix.Data
{
    public class PeriodSetting
    {
    }
}
