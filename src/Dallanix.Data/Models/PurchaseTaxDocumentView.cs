namespace Dallanix.Data.Models
{
    public class PurchaseTaxDocumentView
    {
    }
}
