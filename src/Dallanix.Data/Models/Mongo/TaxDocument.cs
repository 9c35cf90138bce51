namespace Dallanix.Data.Models.Mongo
{
    public partial class TaxDocument : Dallanix.Data.Mongo.IMongoDocument
    {
    }
}
