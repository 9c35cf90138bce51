namespace Dallanix.Data
{
    public class MongoRdCompany
    {
    }
}
