/*
 * Exposes one nullable flag, IsPartialWithUpdateInventory, so an unset value stays apart from
 * false.
 */
namespace Dallanix.Data
{
    public interface IPartialWithUpdateInventory
    {
        bool? IsPartialWithUpdateInventory { get; set; }
    }
}
