using Core.Interface;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Data.Models
{
    /// <summary>
    /// Imported bank statements, one document per account and date range, in the "BankStatement"
    /// collection.
    /// </summary>
    public class StatementMongoDataHandler : MongoDataHandler<MongoBankStatement, IMongoDBContext>
    {
        public StatementMongoDataHandler(IMongoDBContext context)
            : base(context, "BankStatement")
        {
        }
    }
}
