/*
 * Declares an empty model class that has no members and carries no data.
 */
namespace Dallanix.Logic.Models
{
    public class InventoryModel
    {
    }
}
