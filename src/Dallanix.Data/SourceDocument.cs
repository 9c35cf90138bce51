namespace Dallanix.Data
{
    public class SourceDocument
    {
    }
}
