/*
 * The only member, Failed, is 0, so a default value reads as Failed.
 */
namespace Dallanix.Data
{
    public enum DocumentCreateUpdateState
    {
        Failed
    }
}
