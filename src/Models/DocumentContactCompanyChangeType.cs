/*
 * Change kinds for a document's contact and company, numbered with explicit odd values 1 to 7.
 */
namespace Dallanix.Logic.Models
{
    public enum DocumentContactCompanyChangeType
    {
        Contact = 1,
        Company = 3,
        Both = 5,
        NotBoth = 7
    }
}
