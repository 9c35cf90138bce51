namespace Dallanix.Data.Models.Mongo
{
    public class TaxIvItem
    {
    }
}
