/*
 * Redis key kinds for product data, with explicit values 1 and 3.
 */
namespace Dallanix.Logic.Models
{
    public enum RedisProductKeys
    {
        ProductUnits = 1,
        ProductCatagories = 3
    }
}
