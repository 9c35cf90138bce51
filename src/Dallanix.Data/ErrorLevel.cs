/*
 * Error levels; Error is the only member, with value 0.
 */
namespace Dallanix.Data
{
    public enum ErrorLevel
    {
        Error
    }
}
