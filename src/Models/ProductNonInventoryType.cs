/*
 * Kind of a non-inventory product; the enum declares no values.
 */
namespace Dallanix.Logic.Models
{
    public enum ProductNonInventoryType
    {
    }
}
