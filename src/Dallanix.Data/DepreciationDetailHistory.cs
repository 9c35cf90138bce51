namespace Dallanix.Data
{
    public class DepreciationDetailHistory
    {
    }
}
