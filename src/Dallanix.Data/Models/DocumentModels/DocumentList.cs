namespace Dallanix.Data.Models.DocumentModels
{
    public class DocumentList
    {
    }
}
