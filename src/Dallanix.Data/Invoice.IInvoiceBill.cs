using Dallanix.Data.Interfaces.MongoDocument;

namespace Dallanix.Data
{
    public partial class Invoice : IInvoiceBill
    {
    }
}
