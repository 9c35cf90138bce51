/*
 * Names the two document serial modes, Auto and Free.
 */
namespace Dallanix.Data
{
    public enum DocumentSerialMode
    {
        Auto,
        Free
    }
}
