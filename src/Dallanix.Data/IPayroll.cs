/*
 * Declares no members, so any type can implement it without adding code.
 */
namespace Dallanix.Data
{
    public interface IPayroll
    {
    }
}
