namespace Dallanix.Data.Models
{
    public class StatementMongoDataHandler
    {
    }
}
