/*
 * Has the single value Unit, numbered 0, which is also the default of any field of this type.
 */
namespace Dallanix.Data
{
    public enum InventoryCostType
    {
        Unit
    }
}
