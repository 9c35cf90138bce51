/*
 * Data handler for IBookOfAccountDataHandler, adding no members of its own.
 */
using Dallanix.Data.Interfaces;

namespace Dallanix.Data.Handlers
{
    public class BookOfAccountDataHandler : IBookOfAccountDataHandler
    {
    }
}
