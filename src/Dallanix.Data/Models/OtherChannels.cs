namespace Dallanix.Data.Models
{
    public class OtherChannels
    {
    }
}
