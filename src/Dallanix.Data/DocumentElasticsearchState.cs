namespace Dallanix.Data
{
    public class DocumentElasticsearchState
    {
    }
}
