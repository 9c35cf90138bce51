namespace Dallanix.Data.Handlers.Documents
{
    public class DocumentQuery
    {
    }
}
