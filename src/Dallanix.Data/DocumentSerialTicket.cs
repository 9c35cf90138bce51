/*
 * Running number record for one company and document type, under a running number type with an
 * optional year and month.
 */
namespace Dallanix.Data
{
    public partial class DocumentSerialTicket
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public DocumentTypes DocumentType { get; set; }
        public RunningNumberType RunningNumberType { get; set; }
        public int? RunningNumberYear { get; set; }
        public int? RunningNumberMonth { get; set; }
        public long RunningNumber { get; set; }
    }
}
