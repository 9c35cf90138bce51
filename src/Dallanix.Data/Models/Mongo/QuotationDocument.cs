namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// The Mongo body of a quotation.
    /// </summary>
    public class QuotationDocument : MongoDocument
    {
    }
}
