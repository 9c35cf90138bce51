namespace Dallanix.Data.Models.DocumentModels
{
    public interface IDocumentModel<T, TJson>
    {
    }
}
