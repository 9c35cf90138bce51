namespace Dallanix.Data.Models
{
    public class DepreciationDetail
    {
    }
}
