using Dallanix.Data;
using Dallanix.Data.Mongo;

namespace Dallanix.Logic
{
    public abstract partial class BaseDocumentLogic<T, TJson>
     where T : class, IDocument
     where TJson : class, IMongoDocument, new()
	{
    }
}
