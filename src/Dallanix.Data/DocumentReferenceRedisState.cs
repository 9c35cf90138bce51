/*
 * Enum with no named members; only the default value 0 exists.
 */
namespace Dallanix.Data
{
    public enum DocumentReferenceRedisState
    {
    }
}
