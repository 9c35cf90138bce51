namespace Dallanix.Data.Models.Mongo
{
    public interface IGLDocument
    {
    }
}
