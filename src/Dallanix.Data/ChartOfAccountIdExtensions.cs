/*
 * Turns a ChartOfAccountId into int with an explicit cast.
 */
namespace Dallanix.Data
{
    public static class ChartOfAccountIdExtensions
    {
        public static int ToInt(this ChartOfAccountId chartOfAccountId)
        {
            return (int)chartOfAccountId;
        }
    }
}
