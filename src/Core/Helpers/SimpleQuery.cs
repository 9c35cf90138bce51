namespace Core.Helpers
{
    public class SimpleQuery
    {
    }
}
