namespace Dallanix.Data
{
    public class MongoProductInventory
    {
    }
}
