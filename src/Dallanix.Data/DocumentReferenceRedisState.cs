namespace Dallanix.Data
{
    public class DocumentReferenceRedisState
    {
    }
}
