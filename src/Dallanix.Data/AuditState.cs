namespace Dallanix.Data
{
    public class AuditState
    {
    }
}
