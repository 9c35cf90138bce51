namespace Dallanix.Data
{
    public class InvoicingEntities
    {
    }
}
