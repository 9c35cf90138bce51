using System;

namespace Dallanix.Data.Models.Mongo
{
    /// <summary>
    /// A tax line of a tax document body.
    /// </summary>
    public class TaxDocumentDetail
    {
        public string VatItemId { get; set; }
        public decimal VatValue { get; set; }
        public DateTime Date { get; set; }
        public string DocumentSerial { get; set; }
        public decimal Amount { get; set; }
    }
}
