namespace Dallanix.Data.Models
{
    public class PettyCash
    {
    }
}
