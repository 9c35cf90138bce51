/*
 * Inventory error codes; FlowDataException stores them as Code beside a message type.
 */
namespace Dallanix.Data.Exceptions
{
    public enum InventoryExceptionCode
    {
        NotEnoughFoStockOnCreation,
        NotEnoughStock
    }
}
