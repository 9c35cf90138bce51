/*
 * Pairs an integer chart-of-account code with a name and description.
 */
namespace Dallanix.Logic.Models
{
    public class ChartOfAccountSystemCode
    {
        public int Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
