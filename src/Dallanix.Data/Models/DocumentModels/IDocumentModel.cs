using Dallanix.Data.Mongo;

namespace Dallanix.Data.Models.DocumentModels
{
    /// <summary>
    /// A document as the logic works on it: the SQL row (Current) and its Mongo body (CurrentJson).
    /// </summary>
    public interface IDocumentModel<T, TJson>
        where T : IDocument
        where TJson : IMongoDocument
    {
        T Current { get; set; }
        TJson CurrentJson { get; set; }
        T Document { get; set; }
        TJson JsonDocument { get; set; }
    }
}
