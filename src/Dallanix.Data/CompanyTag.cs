/*
 * Company tag that carries only its id.
 */
namespace Dallanix.Data
{
    public partial class CompanyTag
    {
        public long Id { get; set; }
    }
}
