/*
 * Pairs a sort field Name with a SortDirection; an unset direction is 0.
 */
namespace Dallanix.Data
{
    public class SortBookOfAccount
    {
        public string Name { get; set; }
        /// <summary>
        /// 1 ascending, -1 descending.
        /// </summary>
        public int SortDirection { get; set; }
    }
}
