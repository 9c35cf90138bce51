namespace Dallanix.Data.Handlers.Documents
{
    /// <summary>
    /// A billing note chosen on an invoice query.
    /// </summary>
    public class InputBill
    {
        public long id { get; set; }
    }
}
