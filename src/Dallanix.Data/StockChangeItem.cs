namespace Dallanix.Data
{
    public class StockChangeItem
    {
    }
}
