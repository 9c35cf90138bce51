namespace Dallanix.Data
{
    public enum AuditState
    {
    }
}
