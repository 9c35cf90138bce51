/*
 * An empty class with no members, base type or interface; it holds no state and does nothing.
 */
namespace Dallanix.Data.Handlers
{
    public class TrialBalanceDataHandler
    {
    }
}
