namespace Dallanix.Data.Models
{
    public class AutoKeyHistory
    {
    }
}
