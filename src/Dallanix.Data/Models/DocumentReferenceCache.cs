namespace Dallanix.Data.Models
{
    public class DocumentReferenceCache
    {
    }
}
