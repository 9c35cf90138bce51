namespace Dallanix.Data.Exceptions
{
    public class PermissionExceptionCode
    {
    }
}
