/*
 * Client platforms, numbered by order from Android 0 to mobile 4.
 */
namespace Dallanix.Data
{
    public enum Platform
    {
        Android,
        Web,
        dekstop,
        iOS,
        mobile
    }
}
