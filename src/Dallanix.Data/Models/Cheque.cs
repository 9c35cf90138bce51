namespace Dallanix.Data.Models
{
    public class Cheque
    {
    }
}
