/*
 * Read model of a document row; DocumentTypes is kept as a plain int, and BatchTaxFilingId is
 * nullable.
 */
namespace Dallanix.Data
{
    public partial class SaleCashReportView
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public int DocumentTypes { get; set; }
        public string DocumentSerial { get; set; }
        public long? BatchTaxFilingId { get; set; }
        public bool IsDelete { get; set; }
    }
}
