namespace Dallanix.Data
{
    public class AuditLog
    {
    }
}
