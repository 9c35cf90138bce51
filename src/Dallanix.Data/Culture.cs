/*
 * Row that pairs an id with a CultureType code.
 */
namespace Dallanix.Data
{
    public partial class Culture
    {
        public long Id { get; set; }
        public CultureType CultureCode { get; set; }
    }
}
