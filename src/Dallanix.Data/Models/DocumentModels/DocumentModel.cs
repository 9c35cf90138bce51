namespace Dallanix.Data.Models.DocumentModels
{
    public class DocumentModel<T, TJson>
    {
    }
}
