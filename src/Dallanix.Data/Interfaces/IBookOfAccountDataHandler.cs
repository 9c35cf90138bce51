/*
 * Declares no members, so it serves only as a type name for implementers.
 */
namespace Dallanix.Data.Interfaces
{
    public interface IBookOfAccountDataHandler
    {
    }
}
