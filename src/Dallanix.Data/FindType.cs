/*
 * Direction for finding a record: Next or Previous.
 */
namespace Dallanix.Data
{
    public enum FindType
    {
        Next,
        Previous
    }
}
