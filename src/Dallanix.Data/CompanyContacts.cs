/*
 * Link row that pairs a company with a contact by their ids.
 */
namespace Dallanix.Data
{
    public partial class CompanyContacts
    {
        public long CompanyId { get; set; }
        public long ContactId { get; set; }
    }
}
